/*
 * Serves four search routes that all render the "SearchResults" view. Each action sets a title,
 * loads the shared list and CMS data through SetSearchPageMetaData, then picks the SearchResults
 * constructor that matches its kind of search. The plain page passes no results and no text. Basic
 * search queries only on non-empty text, the all-tours route always queries, and advanced search
 * queries only when at least one filter Guid is supplied.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using ElbeVel.Web.Views.Search;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Controllers
{
	public class SearchController: Extensions.ControllerBase
	{
		[Endev.Web.Routing.Route("/search")]
		public ActionResult Search()
		{
			SetTitle("Search");

			SetSearchPageMetaData();

			return View("SearchResults", new SearchResults(null, null));
		}

		[Endev.Web.Routing.Route("/search/basic")]
		public ActionResult BasicSearch(string text)
		{
			SetTitle("Basic Search");

			SetSearchPageMetaData();

			// Null or empty text gives a null result list, not an empty array.
			var searchResults = string.IsNullOrEmpty(text) ? null : SearchData.PerformBasicSearch(text).ToArray();

			return View("SearchResults", new SearchResults(searchResults, text));
		}

		[Endev.Web.Routing.Route("/search/all")]
		public ActionResult All()
		{
			SetTitle("All Tours");

			SetSearchPageMetaData();

			var searchResults = SearchData.PerformSearchAll().ToArray();

			return View("SearchResults", new SearchResults(searchResults, true));
		}

		[Endev.Web.Routing.Route("/search/advanced")]
		public ActionResult AdvancedSearch(Guid? departure = null, Guid? duration = null, Guid? destination = null)
		{
			SetTitle("Advanced Search");

			SetSearchPageMetaData();

			// With every filter missing the view gets zero results, not null.
			var searchResults = new SearchResult[0];

			if (departure.HasValue || duration.HasValue || destination.HasValue)
			{
				searchResults = SearchData.PerformAdvancedSearch(departure, duration, destination).ToArray();
			}

			ViewBag.ShowFacebook = true;

			return View("SearchResults", new SearchResults(searchResults, departure, destination, duration));
		}

		private void SetSearchPageMetaData()
		{
			ViewData["PageDurationList"] = Database.Durations.OrderBy(d => d.Name).ToArray();
			ViewData["PageDestinationLocationList"] = ViewData["PageLocationList"] = Database.Locations.ToArray();
			var cmsItem = GetCmsData("search");
			ViewData["CmsPage"] = cmsItem;
			ViewData["MetaDescription"] = cmsItem.MetaDescription;
			ViewData["MetaTitle"] = cmsItem.MetaTitle;
		}

	}

}
