/*
 * Tests of the home page: the root redirects to /home, and a category lists its tours in
 * TourCategoryOrders SortOrder, alongside the navigation links.
 */
using System;
using System.Net;
using Xunit;

namespace ElbeVel.Web.Tests
{
	public class HomeTests
	{
		[Fact]
		public void Root_redirects_to_home()
		{
			using (var site = new Site(false))
			{
				var response = site.Get("/");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.EndsWith("/home", response.Headers.Location.ToString());
			}
		}

		[Fact]
		public void Home_lists_each_category_with_its_tours_in_order_and_shows_the_navigation()
		{
			var tag = Data.Tag();
			var category = Db.Insert("Categories", "DisplayName", "Category " + tag, "SortOrder", 1);
			var second = Data.Tour("S" + tag, "Glacier & Lagoon " + tag);
			var first = Data.Tour("F" + tag, "Fjords " + tag);
			// The second tour is inserted first but gets SortOrder 2, so the page must order by
			// SortOrder and not by insertion.
			Db.Insert("TourCategoryOrders", "TourID", second, "CategoryID", category, "SortOrder", 2);
			Db.Insert("TourCategoryOrders", "TourID", first, "CategoryID", category, "SortOrder", 1);
			using (var site = new Site())
			{
				var html = site.Text("/home");
				Assert.Contains("Category " + tag, html);
				var a = html.IndexOf("href=\"/tours/F" + tag + "/Fjords-" + tag + "\"", StringComparison.Ordinal);
				// The slug drops the ampersand and joins the words with single hyphens, so Glacier
				// & Lagoon becomes Glacier-Lagoon.
				var b = html.IndexOf("href=\"/tours/S" + tag + "/Glacier-Lagoon-" + tag + "\"", StringComparison.Ordinal);
				Assert.True(a > 0 && b > a, "both tours linked, in SortOrder");
				Assert.Contains("Advanced Search", html);
				Assert.Contains("<i>You</i>&nbsp;&nbsp;Drive", html);
				Assert.Contains("/contact-us\"", html);
			}
		}
	}
}
