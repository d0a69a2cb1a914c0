/*
 * Serves the home page, map-data and snippet fragments, and content pages from GetCmsData.
 * Output-cached actions call AddCacheItemDependency("Pages"), so removing that cache item evicts
 * all their cached responses at once. CmsPage, Terms and Privacy all finish in CmsView, which
 * fills ViewData for the shared CmsPage view.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ElbeVel.Web.Views.Cms;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Endev.Data;
using Endev.Imaging;
using Endev.Web.Routing;
using Endev.Web;
using Flow.WebPortal.Queries;
using ElbeVel.Web.Extensions;
namespace ElbeVel.Web.Controllers
{
	[SessionState(System.Web.SessionState.SessionStateBehavior.Disabled)]
	public class CmsController : ElbeVel.Web.Extensions.ControllerBase
	{
		[Route("/")]
		public ActionResult Default()
		{
			return RedirectToAction("Home");
		}

		[Route("/home")]
		[OutputCache(CacheProfile="Pages")]
		public ActionResult Home()
		{
			return RenderHome("home");
		}

		private ActionResult RenderHome(string view)
		{
			Response.AddCacheItemDependency("Pages");

			var home = new Home();
			// Builds a lookup keyed by category display name and leaves out the "Top Five"
			// category. Categories that share a display name fall under one key, and each
			// category's tours keep their join-row SortOrder.
			home.Explore =
				Database.Categories
				.OrderBy(c => c.SortOrder)
				.Where(c => c.DisplayName != "Top Five")
				.ToLookup(
					k => k.DisplayName,
					k => k.TourCategoryOrders
						.OrderBy(o => o.SortOrder)
						.Select(o => o.Tour)
						.Select(t => new TourSummary
						{
							ID = t.ID,
							Title = t.DisplayName,
							Code = t.Code
						}));

			// This is left as an unexecuted query, so the database is read only when the view
			// enumerates TopFive. Explore, by contrast, is materialized here by ToLookup.
			home.TopFive =

				from o in Database.Categories
				.Where(c => c.DisplayName == "Top Five")
				.SelectMany(c => c.TourCategoryOrders)
				.OrderBy(o => o.SortOrder)

				select o.Tour;

			var feature = Database.Tours.FirstOrDefault(x => x.Code == "08H");
			if (feature != null)
				home.FeaturedTour = feature;

			return View(view, home);
		}

		[Route("/home/data/{cat}")]
		[OutputCache(CacheProfile="Pages")]
		public ActionResult HomeData(Guid cat)
		{
			Response.AddCacheItemDependency("Pages");

			var item = Database.Tours.ById(cat);
			return View("HomeData", item.TourMapInfo);
		}

		/// <summary>
		/// Callable only as a child action from a view; an unknown key passes null to the partial.
		/// </summary>
		[ChildActionOnly]
		[Route("/home/snippet/{key}")]
		public ActionResult ShowSnippet(string key)
		{
			return PartialView("Snippet", Database.CmsSnippets.Where(s => s.KeyName == key).FirstOrDefault());
		}
		
		[Route("/content/{key}")]
		[OutputCache(CacheProfile="Pages")]
		public ActionResult CmsPage(string key)
		{
			Response.AddCacheItemDependency("Pages");
			var item = GetCmsData(key);
			if (item == null)
				return RedirectToAction("FourOhFour", "General");
			// Special pages are refused here even though they exist, so they are reachable only
			// through dedicated routes such as Terms and Privacy.
			if (item.IsSpecial)
				throw new HttpException(404, string.Format("The page '{0}' does not exist.", key));

			return CmsView(item);
		}

		[OutputCache(CacheProfile="Pages")]
		[Route("/terms")]
		public ActionResult Terms()
		{
			Response.AddCacheItemDependency("Pages");
			var item = GetCmsData("terms");
			return CmsView(item);
		}

		[OutputCache(CacheProfile="Pages")]
		[Route("/privacy")]
		public ActionResult Privacy()
		{
			Response.AddCacheItemDependency("Pages");
			var item = GetCmsData("privacy");
			return CmsView(item);
		}

		private ActionResult CmsView(CmsPage item)
		{
			ViewData["SelectedItem"] = item;
			// A section's SortOrder-0 page leads it: with pages ordered 0, 1, 2 in one section,
			// page 0 gets pages 1 and 2 as LinkedItems, skipping special ones.
			if (item.SortOrder == 0 && item.CmsSectionID.HasValue)
			{
				ViewData["LinkedItems"] = 
					Database.CmsPages
					.Where(p => p.CmsSectionID == item.CmsSectionID && p.SortOrder != 0 && p.IsSpecial == false)
					.OrderBy(p => p.SortOrder)
					.ToArray();
			}
			ViewData["MetaDescription"] = item.MetaDescription;
			ViewData["MetaTitle"] = item.MetaTitle;
			return View("CmsPage");
		}
	}
}
