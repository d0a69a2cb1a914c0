/*
 * Keeps a browser's favourite tours in a Basket row whose ID sits in the "favs" cookie for five
 * years. Each action finds the basket through GetBasketFromCookie, changes it and saves, then
 * redirects to the List GET page. The POST form emails the basket and can record a Subscription
 * for that address.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using ElbeVel.Web.Views.Favorites;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Endev.Data;
using System.Web.UI;
using ElbeVel.Web.Extensions;
using Endev.Web.Routing;
using Endev.Web;
using Flow.WebPortal.Queries;
using ElbeVel.Web.Extensions.UI;
namespace ElbeVel.Web.Controllers
{
    public class FavoritesController : ElbeVel.Web.Extensions.ControllerBase
    {
        private const string FavsCookie = "favs";

        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            base.OnActionExecuting(filterContext);
            ViewData["IsFavorites"] = true;
        }

		[Route("/favourites")]
		public ActionResult List()
		{
            ViewBag.PageCmsData = GetCmsData("favourites");
            // Without a cookie, an unsaved empty Basket is shown through the Empty view. If the
            // cookie matches no basket, the lookup gives null and Empty is rendered with no model.
            var basket = (Request.Cookies[FavsCookie] == null)
				? new Basket()
				: GetBasketFromCookie();
            if (basket == null)
				return View("Empty");
			var view = new global::ElbeVel.Web.Views.Favorites.Index(basket);
			ViewData["PageBasketItems"] = basket.BasketItems.ToArray();
			if (basket.BasketItems.Any())
			{
				return View("Index", view);
			}
			return View("Empty", view);
		}


		[Route("/favourites/{id}")]
		public ActionResult ListByID(Guid id)
		{
			// Overwrites the browser's cookie with the given basket ID, so that basket becomes
			// this browser's favourites.
			AddFavsCookie(id);
			return RedirectToAction("List");
		}

		[HttpPost]
		public ActionResult List(ElbeVel.Web.Views.Favorites.Index input)
		{
			Subscription subscription;
			if (Request.Cookies[FavsCookie] == null)
				throw new ApplicationException("no cookie");
			var basket = GetBasketFromCookie();
			if (basket == null)
				return RedirectToAction("List");
			basket.Email = input.EmailAddress;
			// GetLeftPart(UriPartial.Authority) passes only the scheme, host and port of the
			// current request.
			basket.SendEmail(Request.Url.GetLeftPart(UriPartial.Authority));
			if (input.Subscribe)
			{
				// An existing subscription for the address is reused and only its time is
				// refreshed. The single Save below commits it together with the basket's new
				// email.
				subscription = Database.Subscriptions.FirstOrDefault(s => s.Email == basket.Email);
				if (subscription == null)
				{
					subscription = new Subscription { Email = basket.Email };
					Database.Subscriptions.AddObject(subscription);
				}
				subscription.TimeSubscribed = DateTime.Now;
			}
			Database.Save();
            this.SetStatus(string.Format("An email has being sent to {0} allowing acces to your favourites.", basket.Email));
			return RedirectToAction("List");
		}

		private Basket GetBasketFromCookie()
		{
			// A cookie value that is not a GUID makes the Guid constructor throw. BasketItems is
			// loaded eagerly because callers read it straight away.
			return Database.Baskets.Include("BasketItems").ById(new Guid(Request.Cookies[FavsCookie].Value));
		}

		private void AddFavsCookie(Guid id)
		{
			var cookie = new HttpCookie(FavsCookie, id.ToString()) { Expires = DateTime.Now.AddYears(5) };
			Response.Cookies.Add(cookie);
		}

		[Route("/favourites/add")]
		[HttpPost]
		public ActionResult Add(Guid id)
		{
			Basket basket = null;
			if (Request.Cookies[FavsCookie] != null)
			{
				basket = GetBasketFromCookie();
			}
			if (basket == null)
			{
				basket = new Basket();
				basket.TimeModified = basket.TimeCreated = DateTime.Now;
				Database.Baskets.AddObject(basket);
				Database.Save();
				AddFavsCookie(basket.ID);
			}
			// Here id is a tour ID; a tour already in the basket is not added twice, though the
			// status message still shows.
			if (!basket.BasketItems.Where(item => item.TourID == id).Any())
			{
				var item = new BasketItem { TourID = id };
				basket.BasketItems.Add(item);
				Database.Save();
			}
            this.SetStatus("Tour added to favorites.");
			return RedirectToAction("List");
		}

		[Route("/favourites/remove")]
		[HttpPost]
		public ActionResult Remove(Guid id)
		{
			var basket = (Request.Cookies[FavsCookie] == null) ? null : GetBasketFromCookie();
			// Here id is the BasketItem's own ID, not a tour ID, and only items of the cookie's
			// basket can be removed.
			var item = (basket == null) ? null : basket.BasketItems.FirstOrDefault(b => b.ID == id);
			if (item == null)
				return RedirectToAction("List");
			Database.BasketItems.DeleteObject(item);
			Database.Save();
            this.SetStatus("Favourite removed.");
			return RedirectToAction("List");
		}
	}
}
