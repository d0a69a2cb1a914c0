/*
 * Gives XmlSerializer the sitemaps.org urlset shape: each entry in Entries becomes a url element
 * with loc, lastmod and priority children, in that order.
 */
using System;
using System.Web;
using System.Xml.Serialization;

namespace ElbeVel.Web.Extensions
{
	[XmlRoot("urlset", Namespace="http://www.sitemaps.org/schemas/sitemap/0.9")]
	public class GoogleSiteMap
	{
		[XmlElement("url")]
		public GoogleSiteMapEntry[] Entries { get; set; }
	}

	public class GoogleSiteMapEntry
	{
		[XmlElement("loc")]
		public string Url { get; set; }

		[XmlElement("lastmod")]
		public DateTime Modified { get; set; }

		[XmlElement("priority")]
		public double Priority { get; set; }
	}
}
