/*
 * Builds tour page URLs for the Tour action from a tour's code and a slug of its name. Each run of
 * characters other than ASCII letters and digits becomes one hyphen, and hyphens at the edges are
 * trimmed, so "Rhine & Moselle (8 days)" gives "Rhine-Moselle-8-days".
 */
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Flow.WebPortal.Entities;
using ElbeVel.Web.Views.Cms;

namespace ElbeVel.Web.Extensions
{
	public static class TourUrlExtensions
	{
		public static string Tour(this UrlHelper url, Tour tour)
		{
			var name = Regex.Replace(tour.DisplayName, "[^a-zA-Z0-9]+", "-").Trim('-');

			return url.Action("Tour", "Tour", new { code = tour.Code, title = name });
		}

		public static string Tour(this UrlHelper url, SearchResult tour)
		{
			var name = Regex.Replace(tour.DisplayName, "[^a-zA-Z0-9]+", "-").Trim('-');

			return url.Action("Tour", "Tour", new { code = tour.Code, title = name });
		}

		public static string Tour(this UrlHelper url, Views.Cms.TourSummary tour)
		{
			var name = Regex.Replace(tour.Title, "[^a-zA-Z0-9]+", "-").Trim('-');

			return url.Action("Tour", "Tour", new { code = tour.Code, title = name });
		}
	}
}
