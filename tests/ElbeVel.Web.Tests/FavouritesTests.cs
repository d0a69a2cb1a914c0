/*
 * Tests of the favourites basket. Add posts a tour, checks the redirect and returns the basket ID
 * held in the favs cookie, so later steps can query BasketItems and Baskets directly. The tests
 * cover duplicate adds, removal by basket item ID and emailing the basket link with an optional
 * subscription. They also cover the server refusing a bad address and a cookie that names no
 * basket.
 */
using System;
using System.Net;
using System.Text.RegularExpressions;
using Xunit;

namespace ElbeVel.Web.Tests
{
	public class FavouritesTests
	{
		static Guid Add(Site site, Guid tour)
		{
			Assert.Equal("/favourites", site.Post("/favourites/add", "id", tour.ToString()).Headers.Location.OriginalString);
			// The cookie's value is the basket ID, so repeated adds from one visitor must return
			// the same Guid.
			return new Guid(site.Cookies.GetCookies(new Uri(Site.Url))["favs"].Value);
		}

		static int Count(string html, string text)
		{
			// Regex.Escape makes the text match literally, so the result counts exact occurrences;
			// it is 1 when a tour was added twice but listed once.
			return Regex.Matches(html, Regex.Escape(text)).Count;
		}

		[Fact]
		public void Added_tours_are_listed_once_each_and_removing_one_leaves_the_other()
		{
			var tag = Data.Tag();
			var a = Data.Tour("A" + tag, "Alpha " + tag);
			var b = Data.Tour("B" + tag, "Beta " + tag);
			using (var site = new Site(false))
			{
				Assert.Contains("no favourites yet", site.Text("/favourites"));
				var basket = Add(site, a);
				Assert.Equal(basket, Add(site, b));
				Add(site, b);
				var html = site.Text("/favourites");
				Assert.Equal(1, Count(html, "href=\"/tours/A" + tag + "/Alpha-" + tag + "\""));
				Assert.Equal(1, Count(html, "href=\"/tours/B" + tag + "/Beta-" + tag + "\""));
				// Removal takes the BasketItems ID, not the tour ID, and the page must carry that
				// ID as a form value.
				var item = (Guid)Db.Scalar("SELECT ID FROM BasketItems WHERE BasketID = @p0 AND TourID = @p1", basket, a);
				Assert.Contains("value=\"" + item + "\"", html);
				site.Post("/favourites/remove", "id", item.ToString());
				html = site.Text("/favourites");
				Assert.DoesNotContain("Alpha " + tag, html);
				Assert.Contains("Beta " + tag, html);
			}
		}

		[Fact]
		public void Emailed_link_shows_the_list_without_the_cookie_and_subscribe_stores_the_address()
		{
			var tag = Data.Tag();
			var email = tag + "@example.org";
			using (var site = new Site(false))
			{
				var basket = Add(site, Data.Tour("M" + tag, "Mail " + tag));
				Assert.Contains("name=\"Subscribe\"", site.Text("/favourites"));
				// Subscribe is posted as true then false, the pair a checkbox and its hidden field
				// send; the test expects the subscription to be stored.
				Assert.Equal("/favourites", site.Post("/favourites", "EmailAddress", email, "Subscribe", "true", "Subscribe", "false").Headers.Location.OriginalString);
				var html = site.Text("/favourites");
				Assert.Contains("An email has being sent to " + email, html);
				Assert.DoesNotContain("name=\"Subscribe\"", html);
				var link = Site.Url + "/favourites/" + basket;
				Assert.Contains(link, Mail.Find("To: " + email));
				Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM Subscriptions WHERE Email = @p0 AND TimeUnsubscribed IS NULL", email));
				// A new Site has no favs cookie, so the emailed link alone must show the basket's
				// tours.
				using (var other = new Site())
					Assert.Contains("Mail " + tag, other.Text(link));
			}
		}

		[Fact]
		public void Unparseable_email_is_refused_by_the_form_rule_and_by_the_server_with_an_error()
		{
			var tag = Data.Tag();
			using (var site = new Site(false))
			{
				var basket = Add(site, Data.Tour("I" + tag, "Invalid " + tag));
				Assert.Contains("data-val-regex=\"Please enter a valid email address.\"", site.Text("/favourites"));
				var response = site.Post("/favourites", "EmailAddress", "not-an-email " + tag);
				// The server refuses the address by redirecting to /Error; Baskets.Email stays
				// NULL and no mail mentions the address.
				Assert.StartsWith("/Error", response.Headers.Location.OriginalString);
				Assert.Equal(DBNull.Value, Db.Scalar("SELECT Email FROM Baskets WHERE ID = @p0", basket));
				Assert.Empty(Array.FindAll(Mail.All(), m => m.Contains("not-an-email " + tag)));
			}
		}

		[Fact]
		public void Unknown_basket_cookie_shows_the_empty_page()
		{
			using (var site = new Site())
			{
				// A random Guid names no basket, so the page must fall back to the empty message.
				site.Cookies.Add(new Uri(Site.Url), new Cookie("favs", Guid.NewGuid().ToString()));
				Assert.Contains("no favourites yet", site.Text("/favourites"));
			}
		}
	}
}
