/*
 * Serves the site's utility endpoints: error and 404 pages, the XML sitemap, cached image and
 * upload downloads, a cache-reset hook, unsubscribe handling and the cached navigation menu. The
 * sitemap and navigation both read CMS pages and tours from Database and turn each into an
 * absolute URL by prefixing the request's scheme and host. Image and upload actions write files
 * straight to the response and return null, so no view result is rendered. Nested cache attributes
 * tie cached output to the "Pages" cache dependency key.
 */
using System;
using System.Collections.Generic;
using System.Data.Objects;
using System.IO;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.SessionState;
using System.Xml.Serialization;
using Endev.Imaging;
using Endev.Web.Routing;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Flow.WebPortal.Queries;
using ElbeVel.Web.Extensions;
using ControllerBase = ElbeVel.Web.Extensions.ControllerBase;
using ElbeVel.Web.Views.General;

namespace ElbeVel.Web.Controllers
{
	/// <summary>
	/// Session state is disabled for every action here, so none of them can read or write Session.
	/// </summary>
	[SessionState(SessionStateBehavior.Disabled)]
	public class GeneralController : ControllerBase
	{
		private const string IfModifiedSinceHeader = "If-Modified-Since";

		private const string EtagHeader = "Etag";

		[Route("/error")]
		public ActionResult Error(string code = null, string message = null, string reference = null)
		{
			try
			{
				// Only "404" changes the status code; any other code still renders the Error view
				// with the default status.
				if (!string.IsNullOrEmpty(code) && code == "404")
				{
					base.Response.StatusCode = int.Parse(code);
				}
			}
			catch (Exception)
			{
			}
			return base.View(new Error(code, reference, message));
		}

		[XmlOutputCache(CacheProfile = "Pages")]
		[Route("/sitemap.xml")]
		public ActionResult SitemapXml()
		{
			GoogleSiteMap googleSiteMap = new GoogleSiteMap();
			List<GoogleSiteMapEntry> list = new List<GoogleSiteMapEntry>();

			string leftPart = base.Request.Url.GetLeftPart(UriPartial.Authority);
			// First throws when there are no snippets, while FirstOrDefault on tours yields
			// DateTime.MinValue, so an empty tour table leaves the snippet date as the home page
			// date.
			DateTime snippetsModified = Database.CmsSnippets.OrderByDescending(d => d.TimeModified).Select(d => d.TimeModified).First();
			DateTime toursModified = Database.Tours.OrderByDescending(d => d.TimeModified).Select(d => d.TimeModified).FirstOrDefault();
			list.Add(CreateEntry(base.Url.Action("Home", "Cms"), (snippetsModified > toursModified) ? snippetsModified : toursModified, leftPart, 0.8));
			list.AddRange(
				from tour in Database.Tours.AsEnumerable()
				select CreateEntry(base.Url.Tour(tour), tour.TimeModified, leftPart, 0.7)
			);
			list.AddRange(
				from c in Database.CmsPages.Where(c => !c.IsSpecial).AsEnumerable()
				select CreateEntry(base.Url.Action("CmsPage", "Cms", new { key = c.UrlName }), c.TimeModified, leftPart, 0.6)
			);
			// Single throws if the "contact-us" or "agents" page is missing or duplicated, which
			// fails the whole sitemap.
			list.Add(CreateEntry(base.Url.Action("ContactUs", "Contact"), Database.CmsPages.Single(c => c.UrlName == "contact-us").TimeModified, leftPart, 0.3));
			list.Add(CreateEntry(base.Url.Action("AgentContactUs", "Contact"), Database.CmsPages.Single(c => c.UrlName == "agents").TimeModified, leftPart, 0.2));
			googleSiteMap.Entries = list.ToArray();
			base.Response.Clear();
			base.Response.ContentType = "text/xml";
			XmlSerializerNamespaces xmlSerializerNamespaces = new XmlSerializerNamespaces();
			xmlSerializerNamespaces.Add("", "http://www.sitemaps.org/schemas/sitemap/0.9");
			SiteMapSerializer.Serialize(base.Response.Output, googleSiteMap, xmlSerializerNamespaces);
			// The XML is written directly to Response.Output, so no action result is returned.
			return null;
		}

		private static readonly XmlSerializer SiteMapSerializer = new XmlSerializer(typeof(GoogleSiteMap));

		private GoogleSiteMapEntry CreateEntry(string path, DateTime modificationDate, string authority, double priority = 0.5)
		{
			return new GoogleSiteMapEntry {
				Modified = modificationDate,
				Url = string.Format("{0}{1}", authority, path),
				Priority = priority
			};
		}

		[Route("/images/{id}/{mode}")]
		public ActionResult Image(Guid id, string mode)
		{
			return ImageSet(id, mode, "TourImages");
		}

		[Route("/images/{id}/{mode}/{imageSetKey}")]
		public ActionResult ImageSet(Guid id, string mode, string imageSetKey)
		{
			// Both segments become parts of a file path, so anything IsNameSegment rejects ends as
			// a 404 before the path is built.
			if (!IsNameSegment(imageSetKey) || !IsNameSegment(mode))
			{
				base.Response.StatusCode = 404;
				return null;
			}
			string path = ImageService.GetPath(imageSetKey, mode, id);
			FileInfo fileInfo = new FileInfo(path);
			DateTime lastWriteTime = fileInfo.LastWriteTime;
			// Drops the sub-second part of the write time, e.g. 12:00:05.4567890 becomes 12:00:05,
			// so it can equal an If-Modified-Since date, which carries whole seconds only.
			DateTime timeLoaded = lastWriteTime.AddTicks(lastWriteTime.Ticks % TimeSpan.TicksPerSecond * -1);
			if (base.Request.Headers[IfModifiedSinceHeader] != null || base.Request.Headers[EtagHeader] != null)
			{
				try
				{
					// If-Modified-Since wins when both headers are present; otherwise the Etag
					// header is read as a tick count. A parse failure is caught and the full image
					// is sent.
					DateTime d = (base.Request.Headers[IfModifiedSinceHeader] != null) ? DateTime.Parse(base.Request.Headers[IfModifiedSinceHeader], null) : new DateTime(long.Parse(base.Request.Headers[EtagHeader]));
					if (timeLoaded <= d)
					{
						base.Response.StatusCode = 304;
						base.Response.StatusDescription = "Not Modified";
						return null;
					}
				}
				catch (Exception ex)
				{
					Console.WriteLine(ex.Message);
				}
			}
			// Last-Modified and the quoted tick-count ETag come from the same truncated time, so a
			// client sending either back gets a 304 while the file is unchanged.
			base.Response.Cache.SetCacheability(HttpCacheability.Public);
			base.Response.Cache.SetLastModified(timeLoaded);
			base.Response.Cache.SetETag(string.Format("\"{0}\"", timeLoaded.Ticks));
			base.Response.ContentType = "image/jpeg";
			if (!System.IO.File.Exists(path))
			{
				base.Response.StatusCode = 404;
			}
			else
			{
				base.Response.WriteFile(path);
			}
			return null;
		}

		/// <summary>
		/// Rejects null or empty values, values made only of dots such as "." or "..", and values
		/// containing characters not allowed in a file name, such as path separators.
		/// </summary>
		private static bool IsNameSegment(string value)
		{
			return !string.IsNullOrEmpty(value)
				&& value.Trim('.').Length > 0
				&& value.IndexOfAny(Path.GetInvalidFileNameChars()) < 0;
		}

		[Route("/uploads/{id}")]
		public ActionResult File(Guid id)
		{
			var fileUpload = FileUploadQueries.ById(Database.FileUploads, id);
			if (fileUpload == null)
			{
				base.Response.StatusCode = 404;
				return null;
			}
			base.Response.WriteFile(fileUpload.FileNameAndPath);
			// The attachment disposition makes browsers download the file under its stored name
			// instead of showing it.
			base.Response.AddHeader("Content-Disposition", string.Format(" {0};filename={1} ", "attachment", fileUpload.Name));
			base.Response.AddHeader("Content-Length", fileUpload.ByteCount.ToString());
			return null;
		}

		[Route("/cache/clear")]
		[Authorize]
		public ActionResult CacheClear()
		{
			MvcApplication.SetCacheKey();
			return null;
		}

		public class PagesOutputCache : OutputCacheAttribute
		{
			/// <summary>
			/// Adds a dependency on the "Pages" cache item, so cached output is dropped whenever
			/// that item is changed or removed.
			/// </summary>
			public override void OnResultExecuting(ResultExecutingContext filterContext)
			{
				base.OnResultExecuting(filterContext);
				filterContext.HttpContext.Response.AddCacheItemDependency("Pages");
			}
		}

		public class XmlOutputCache : PagesOutputCache
		{
			public override void OnResultExecuting(ResultExecutingContext filterContext)
			{
				base.OnResultExecuting(filterContext);
				// Runs after the base attribute, so the content type is forced to text/xml on the
				// cached response too.
				filterContext.HttpContext.Response.ContentType = "text/xml";
			}
		}

		/// <summary>
		/// Only callable as a child action; the output is cached for an hour and varies by the
		/// custom "Pages" key rather than by parameters.
		/// </summary>
		[ChildActionOnly]
		[Route("/children/nav")]
		[PagesOutputCache(Duration = 3600, VaryByParam = "None", VaryByCustom = "Pages")]
		public ActionResult BuildNavigation()
		{
			NavItem navItem = new NavItem();
			UrlHelper helper = base.Url;
			IOrderedQueryable<CmsPage> sortedPages = Database.CmsPages.OrderBy(c => c.SortOrder);
			string leftPart = base.Request.Url.GetLeftPart(UriPartial.Authority);
			// The order of the Add calls below is the order of the top-level menu items.
			navItem.Children.Add(CreateEntry(helper.Action("Home", "Cms"), leftPart, "Home", null));
			List<NavItem> list = new List<NavItem> {
				CreateEntry(helper.Action("AdvancedSearch", "Search"), leftPart, "Advanced Search", null)
			};
			list.AddRange(CreateEntries(sortedPages.Where(c => c.CmsSection.InternalName == "Tours" && !c.IsSpecial), helper, leftPart));
			navItem.Children.Add(CreateEntry(helper.Action("AdvancedSearch", "Search"), leftPart, "Tours", list));
			// ToList loads the matching tours first, so sorting by Code runs in memory.
			List<Tour> source = Database.TourGroups.Where(x => x.InternalName.StartsWith("You Drive")).SelectMany(x => x.Tours).ToList();
			IEnumerable<NavItem> childItems = source.OrderBy(x => x.Code).Select(x => new NavItem {
				Name = x.DisplayName,
				Url = helper.Tour(x)
			});
			navItem.Children.Add(CreateEntry(helper.Action("Index", "Home"), leftPart, "<i>You</i>&nbsp;&nbsp;Drive", childItems));
			AddCmsSection(navItem, helper, leftPart, sortedPages, "Bookings");
			AddCmsSection(navItem, helper, leftPart, sortedPages, "Need to Know");
			// Here the authority argument is an external host, so the entry points outside this
			// site.
			navItem.Children.Add(CreateEntry("/?93b7f-1192921", "http://bookings.bookitsecure.com", "HOT DEALS", null));
			AddCmsSection(navItem, helper, leftPart, sortedPages, "About Us");
			var contact = CreateEntry(helper.Action("ContactUs", "Contact"), leftPart, "Contact", null);
			contact.Children.Add(CreateEntry(helper.Action("AgentContactUs", "Contact"), leftPart, "Agents", null));
			navItem.Children.Add(contact);
			return PartialView("Nav", navItem);
		}

		/// <summary>
		/// The section's first page by SortOrder is the section link; the rest become its children.
		/// Example: pages A, B, C give a link to A with children B and C. Sections with no pages
		/// are skipped.
		/// </summary>
		private static void AddCmsSection(NavItem item, UrlHelper helper, string leftPart, IOrderedQueryable<CmsPage> sortedPages, string sectionName)
		{
			CmsPage cmsPage = sortedPages.FirstOrDefault(c => c.CmsSection.InternalName == sectionName);
			if (cmsPage == null)
			{
				return;
			}
			string url = helper.Action("CmsPage", "Cms", new {
				key = cmsPage.UrlName
			});
			item.Children.Add(CreateEntry(url, leftPart, sectionName, CreateEntries(sortedPages.Where(c => c.CmsSection.InternalName == sectionName).AsEnumerable().Skip(1), helper, leftPart)));
		}

		/// <summary>
		/// The query is deferred and only runs when CreateEntry enumerates it through AddRange.
		/// </summary>
		private static IEnumerable<NavItem> CreateEntries(IEnumerable<CmsPage> childItems, UrlHelper helper, string leftPart)
		{
			return from c in childItems
			select CreateEntry(helper.Action("CmsPage", "Cms", new {
				key = c.UrlName
			}), leftPart, c.Title, null);
		}
		/// <summary>
		/// Navigation counterpart of the sitemap CreateEntry: same authority-plus-path URL, with
		/// optional children appended.
		/// </summary>
		private static NavItem CreateEntry(string url, string authority, string title, IEnumerable<NavItem> childItems = null)
		{
			NavItem navItem = new NavItem {
				Name = title,
				Url = string.Format("{0}{1}", authority, url)
			};
			if (childItems != null)
			{
				navItem.Children.AddRange(childItems);
			}
			return navItem;
		}

		[Route("/404")]
		public ActionResult FourOhFour()
		{
			base.Response.StatusCode = 404;
			return View("404");
		}

		[Route("/unsubscribe")]
		public ActionResult UnSubscribe(Guid id)
		{
			Subscription subscription = SubscriptionQueries.ById(Database.Subscriptions, id);
			if (subscription == null)
			{
				// An unknown id raises an exception rather than rendering the view.
				throw new ArgumentException(string.Format("subscription {0} not found", id));
			}
			// Sets the unsubscribe time to local server time and saves it before the confirmation
			// view is shown.
			subscription.TimeUnsubscribed = DateTime.Now;
			Database.Save();
			return View();
		}

		public class NavItem
		{
			public string Name { get; set; }

			public string Url { get; set; }

			/// <summary>
			/// Initialized at construction, so Children is never null for a new item and Add or
			/// AddRange can be called directly.
			/// </summary>
			public List<NavItem> Children = new List<NavItem>();
		}
	}
}
