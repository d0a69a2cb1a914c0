/*
 * Tests of the public pages. Each seeds rows straight through Db, or files on disk, and reads
 * pages as an anonymous visitor. Text opens a fresh Site per call, so no cookie carries over. Page
 * inserts a CMS page whose text fields all end with its key. The tests cover tours, search,
 * unsubscribing and the sitemap. They also cover stored images with conditional GET, an error
 * reference that is logged without the request's secret values, and clearing the navigation cache.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Http;
using Xunit;

namespace ElbeVel.Web.Tests
{
	public class PublicSiteTests
	{
		static string Text(string path)
		{
			using (var site = new Site())
				return site.Text(path);
		}

		static Guid Page(string key, Guid section, int order, bool special = false)
		{
			// Each text field starts with its role and ends with key, so Title a{tag} and Body
			// a{tag} can be asserted side by side.
			return Db.Insert("CmsPages", "UrlName", key, "Title", "Title " + key, "Body1", "<p>Body " + key + "</p>", "PromoPane", "Promo " + key,
				"Summary", "Summary " + key, "IsSpecial", special, "SortOrder", order, "CmsSectionID", section, "TimeModified", DateTime.Now);
		}

		[Fact]
		public void Home_lists_the_top_five_tours_with_their_text()
		{
			var tag = Data.Tag();
			var tour = Data.Tour("T" + tag, "Top " + tag);
			Db.Exec("UPDATE Tours SET TopFiveBody = @p0 WHERE ID = @p1", "Best of " + tag, tour);
			// The tour's category is named Top Five; the home page must show the tour's link and
			// its TopFiveBody.
			Db.Insert("TourCategoryOrders", "TourID", tour, "CategoryID", Db.Insert("Categories", "DisplayName", "Top Five", "SortOrder", 9), "SortOrder", 0);
			var html = Text("/home");
			Assert.Contains("href=\"/tours/T" + tag + "/Top-" + tag + "\"", html);
			Assert.Contains("Best of " + tag, html);
		}

		[Fact]
		public void Content_page_shows_its_texts_files_and_the_other_pages_of_its_section()
		{
			var tag = Data.Tag();
			var section = Db.Insert("CmsSections", "InternalName", "Section " + tag);
			var page = Page("a" + tag, section, 0);
			Page("b" + tag, section, 1);
			// The third page is special, so it must not appear among the section's links.
			Page("c" + tag, section, 2, true);
			var file = Db.Insert("FileUploads", "CmsPageID", page, "Name", "brochure.pdf", "Extension", ".pdf", "ByteCount", 3, "TimeUploaded", DateTime.Now);
			var html = Text("/content/a" + tag);
			foreach (var part in new[] { "Title a", "<p>Body a", "Promo a", "Summary a" })
				Assert.Contains(part + tag, html);
			Assert.Contains("href=\"/uploads/" + file + "\">brochure.pdf", html);
			Assert.Contains("href=\"/content/b" + tag + "\"", html);
			Assert.DoesNotContain("/content/c" + tag, html);
			Assert.DoesNotContain("/content/a" + tag, Text("/content/b" + tag));
		}

		[Fact]
		public void Unknown_content_goes_to_404_and_a_special_page_to_the_404_error_page()
		{
			using (var site = new Site(false))
				Assert.EndsWith("/404", site.Get("/content/unknown-" + Data.Tag()).Headers.Location.ToString());
			using (var site = new Site())
			{
				// contact-us gets a 404 status and an error message naming the key directly,
				// without a redirect.
				var response = site.Get("/content/contact-us");
				Assert.Equal(HttpStatusCode.NotFound, response.StatusCode);
				Assert.Contains("Error 404: The page &#39;contact-us&#39; does not exist.", Site.Body(response));
				Assert.Equal(HttpStatusCode.NotFound, site.Get("/404").StatusCode);
			}
		}

		[Fact]
		public void Tour_page_shows_details_gallery_map_points_and_favourites_form()
		{
			var tag = Data.Tag();
			var tour = Data.Tour("P" + tag, "Peaks " + tag);
			var group = Db.Scalar("SELECT TourGroupID FROM Tours WHERE ID = @p0", tour);
			var image = Db.Insert("Images", "ImageKey", "TourImages", "Caption", "View " + tag, "SortOrder", 1, "TimeUploaded", DateTime.Now, "TourID", tour);
			var point = Db.Insert("MapPoints", "TourGroupID", group, "DisplayName", "Summit " + tag, "IsHighlight", false, "SkipRouting", false, "SortOrder", 0, "Latitude", 64.1, "Longitude", -21.9);
			Db.Insert("TourMapPoints", "TourID", tour, "MapPointID", point, "SortOrder", 0);
			// Only the code picks the tour; the slug after it can be any text.
			var html = Text("/tours/P" + tag + "/anything");
			foreach (var part in new[] { "<h1>Peaks " + tag, "P" + tag, "Peaks " + tag + " summary", "100.00", "1 day", "Peaks " + tag + " town",
				"/images/" + image + "/Thumbnail", "Summit " + tag, "action=\"/favourites/add\"", "value=\"" + tour + "\"" })
				Assert.Contains(part, html);
			// /home/data/{tour} returns JSON carrying the map point's name.
			Assert.Contains("\"name\":\"Summit " + tag + "\"", Text("/home/data/" + tour));
			using (var site = new Site(false))
				Assert.EndsWith("/404", site.Get("/tours/none" + tag + "/x").Headers.Location.ToString());
		}

		[Fact]
		public void You_Drive_group_tours_use_the_YouDrive_view()
		{
			var tag = Data.Tag();
			// The third argument names the tour's group; a group called You Drive gives the page
			// the YouDrive heading.
			Data.Tour("Y" + tag, "Ring " + tag, "You Drive " + tag);
			Assert.Contains("<h1><i>You</i> Drive: Ring " + tag, Text("/tours/Y" + tag + "/x"));
		}

		[Fact]
		public void Basic_search_finds_a_word_of_the_summary_in_any_case_and_all_lists_every_tour()
		{
			var tag = Data.Tag();
			Data.Tour("B" + tag, "Basic " + tag);
			Data.Tour("O" + tag, "Other " + tag);
			// The query is upper-cased, so matching must ignore case. Each + in the query string
			// decodes to a space, and the form echoes the result back.
			var html = Text("/search/basic?text=BASIC+" + tag.ToUpper() + "+SUMMARY");
			Assert.Contains("href=\"/tours/B" + tag + "/Basic-" + tag + "\"", html);
			Assert.DoesNotContain("/tours/O" + tag + "/", html);
			Assert.Contains("value=\"BASIC " + tag.ToUpper() + " SUMMARY\"", html);
			html = Text("/search/all");
			Assert.Contains("/tours/B" + tag + "/", html);
			Assert.Contains("/tours/O" + tag + "/", html);
		}

		[Fact]
		public void Advanced_search_filters_by_each_value_and_keeps_the_chosen_values()
		{
			var tag = Data.Tag();
			var first = Data.Tour("A" + tag, "First " + tag);
			Data.Tour("Z" + tag, "Second " + tag);
			var destination = Db.Insert("Locations", "Name", "Dest " + tag);
			Db.Exec("INSERT INTO TourLocations (TourID, LocationID) VALUES (@p0, @p1)", first, destination);
			var info = "(SELECT TourInfoID FROM Tours WHERE ID = @p0)";
			// Each filter uses A's own departure, duration or linked destination. The test passes
			// only if Z's departure and duration differ from A's.
			var filters = new[] {
				"departure=" + Db.Scalar("SELECT DepartureLocationID FROM TourInfos WHERE ID = " + info, first),
				"duration=" + Db.Scalar("SELECT DurationID FROM TourInfos WHERE ID = " + info, first),
				"destination=" + destination };
			foreach (var filter in filters)
			{
				var html = Text("/search/advanced?" + filter);
				Assert.Contains("/tours/A" + tag + "/", html);
				Assert.DoesNotContain("/tours/Z" + tag + "/", html);
				Assert.Contains("<option selected=\"selected\" value=\"" + filter.Split('=')[1] + "\"", html);
			}
			// With no filter, A must not be listed.
			Assert.DoesNotContain("/tours/A" + tag + "/", Text("/search/advanced"));
		}

		[Fact]
		public void Unsubscribe_marks_the_subscription()
		{
			var id = Db.Insert("Subscriptions", "Email", Data.Tag() + "@example.com", "TimeSubscribed", DateTime.Now);
			Assert.Contains("Unsubscribed", Text("/unsubscribe?id=" + id));
			// TimeUnsubscribed must no longer be NULL.
			Assert.NotEqual(DBNull.Value, Db.Scalar("SELECT TimeUnsubscribed FROM Subscriptions WHERE ID = @p0", id));
		}

		[Fact]
		public void Sitemap_lists_tours_pages_and_contact()
		{
			var tag = Data.Tag();
			Data.Tour("M" + tag, "Map " + tag);
			Page("s" + tag, Db.Insert("CmsSections", "InternalName", "Section " + tag), 0);
			var xml = Text("/sitemap.xml");
			Assert.Contains("<urlset xmlns=\"http://www.sitemaps.org/schemas/sitemap/0.9\"", xml);
			foreach (var path in new[] { "/tours/M" + tag + "/Map-" + tag, "/content/s" + tag, "/contact-us", "/agents" })
				Assert.Contains("<loc>" + Site.Url + path + "</loc>", xml);
		}

		[Fact]
		public void Stored_image_is_served_then_not_modified_while_current()
		{
			var id = Guid.NewGuid();
			// Stored images live in an Images folder beside the SITE_DB file, under
			// HeroImages/Hero. The URL names the same two folders in the other order:
			// /images/{id}/Hero/HeroImages.
			var folder = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("SITE_DB")), "Images", "HeroImages", "Hero");
			Directory.CreateDirectory(folder);
			// Four bytes are enough, since only the served length is checked.
			File.WriteAllBytes(Path.Combine(folder, id + ".jpg"), new byte[] { 0xFF, 0xD8, 0xFF, 0xD9 });
			using (var site = new Site())
			{
				var response = site.Get("/images/" + id + "/Hero/HeroImages");
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Equal(4, response.Content.ReadAsByteArrayAsync().Result.Length);
				var request = new HttpRequestMessage(HttpMethod.Get, "/images/" + id + "/Hero/HeroImages");
				// Sending the Last-Modified value back as If-Modified-Since must give 304 while
				// the file is unchanged.
				request.Headers.IfModifiedSince = response.Content.Headers.LastModified;
				Assert.Equal(HttpStatusCode.NotModified, site.Http.SendAsync(request).Result.StatusCode);
				Assert.Equal(HttpStatusCode.NotFound, site.Get("/images/" + Guid.NewGuid() + "/Thumbnail").StatusCode);
			}
		}

		[Fact]
		public void A_failing_request_goes_to_the_error_page_with_its_reference()
		{
			var secret = Data.Tag();
			using (var site = new Site(false))
			{
				site.Cookies.Add(new Uri(Site.Url), new Cookie("session", "cookie" + secret));
				// Posting to unsubscribe with an unknown ID and a stray Password field is expected
				// to fail and redirect to the error page. Both the session cookie and the password
				// carry secret.
				var location = site.Post("/unsubscribe?id=" + Guid.NewGuid(), "Password", "form" + secret).Headers.Location.ToString();
				// 10 is the length of Reference=, so the substring is the reference alone.
				var reference = location.Substring(location.IndexOf("Reference=") + 10);
				Assert.Contains("Reference: " + reference, site.Text(location));
				var log = Path.Combine(Path.GetDirectoryName(Environment.GetEnvironmentVariable("SITE_DB")), "Logs", "site.log");
				Assert.Contains("(ref #" + reference + ")", File.ReadAllText(log));
				// The log must hold the reference but neither the cookie value nor the form value.
				Assert.DoesNotContain(secret, File.ReadAllText(log));
			}
		}

		[Fact]
		public void Cache_clear_rebuilds_the_cached_navigation()
		{
			var tag = Data.Tag();
			// Loading home first fills the navigation cache before the new page exists.
			Text("/home");
			Page("n" + tag, (Guid)Db.Scalar("SELECT ID FROM CmsSections WHERE InternalName = 'About Us'"), 5);
			using (var visitor = new Site(false))
				Assert.StartsWith("/admin/login", visitor.Get("/cache/clear").Headers.Location.OriginalString);
			using (var site = Site.Admin())
				for (var i = 0; i < 2; i++)
					Assert.Equal(HttpStatusCode.OK, site.Get("/cache/clear").StatusCode);
			// Home must now list the page added to the About Us section.
			Assert.Contains("/content/n" + tag + "\"", Text("/home"));
		}
	}
}
