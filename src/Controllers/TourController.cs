/*
 * Shows one tour found by its code; the title segment of the route is not used. Responses are
 * output-cached under the "Pages" profile and tied to the "Pages" cache item, so removing that
 * item drops the cached pages.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Endev.Dynamics;
using Endev.Web.Routing;

namespace ElbeVel.Web.Controllers
{
	[SessionState(System.Web.SessionState.SessionStateBehavior.Disabled)]
	public class TourController : Extensions.ControllerBase
	{
		[OutputCache(CacheProfile = "Pages")]
		[Route("/tours/{code}/{title}")]
		public ActionResult Tour(string code)
		{
			Response.AddCacheItemDependency("Pages");

			var tour = Database.Tours.FirstOrDefault(t => t.Code == code);

			if (tour == null)
			{
				return RedirectToAction("FourOhFour", "General");
			}

			ViewData["MetaDescription"] = tour.TourInfo.MetaDescription;
			ViewData["MetaTitle"] = tour.TourInfo.MetaTitle;

			// Tours whose group is named "You Drive..." use their own view.
			if (tour.TourGroup.InternalName.StartsWith("You Drive"))
			{
				return View("YouDrive", tour);
			}

			return View(tour);
		}
	}
}
