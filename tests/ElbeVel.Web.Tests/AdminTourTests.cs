/*
 * End-to-end tests of the tour admin pages. Each test makes its own list rows with Lists, posts
 * forms through an admin Site, then reads back both the pages and the Db tables, and sometimes the
 * public pages as well. Made turns each save's 302 redirect into the ID of the new record. Group,
 * Point and Tour build the fields every form needs, so a test only adds the fields it is about.
 * Every name carries a Data.Tag, so tests that share one database find only their own rows. One
 * class runs alone because it empties Durations while it works.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Http;
using Xunit;

namespace ElbeVel.Web.Tests
{
	public class AdminTourTests
	{
		/// <summary>The last Guid in the redirect's path: the ID of what was just made.</summary>
		static Guid Made(HttpResponseMessage response)
		{
			// Every successful save redirects, so asserting 302 first makes a failed save report
			// its status rather than fail on a missing or wrong Location.
			Assert.Equal(HttpStatusCode.Found, response.StatusCode);
			// Only path segments of exactly 36 characters, the length of a hyphenated Guid, are
			// parsed, and the last one wins: for /tour-admin/{group}/tours/{tour} the tour's ID is
			// returned.
			return response.Headers.Location.OriginalString.Split('/').Where(s => s.Length == 36).Select(Guid.Parse).Last();
		}

		/// <summary>A duration, a location and a category, so the admin is not blocked by MissingData.</summary>
		internal static Guid[] Lists(string tag)
		{
			// The order is fixed: Tour reads [0] as the duration and [1] as the departure
			// location, and tests read [2] as the category.
			return new[] { Db.Insert("Durations", "Name", "D " + tag, "SortOrder", 0), Db.Insert("Locations", "Name", "L " + tag),
				Db.Insert("Categories", "DisplayName", "C " + tag, "SortOrder", 0) };
		}

		static string Group(Site site, string name, params string[] more)
		{
			// Uses Site.Png as the upload for any null value in more.
			return Group(site, name, Site.Png, more);
		}

		/// <summary>Creates a tour group, sending file for any null value in more; returns the group's admin path.</summary>
		static string Group(Site site, string name, byte[] file, params string[] more)
		{
			// With no extra fields a blank Gallery.Caption is still posted, so the gallery part of
			// the form is always sent. The returned path is /tour-admin/ plus the new group's ID,
			// which is the base for /group, /tours and /points.
			return "/tour-admin/" + Made(site.PostFiles("/tour-admin/new", file, new[] { "GroupName", name, "Description", "D", "SubmittedCommand", "Save" }.Concat(more.Length > 0 ? more : new[] { "Gallery.Caption", "" }).ToArray()));
		}

		static Guid Point(Site site, string group, string name)
		{
			// Every point is saved as a highlight at the same coordinates; only the name varies,
			// and the ID is read from the save's redirect.
			return Made(site.Post(group + "/points", "Name", name, "IsHighlight", "True", "SkipRouting", "false", "Latitude", "-45.5", "Longitude", "168.25", "SubmittedCommand", "Save"));
		}

		/// <summary>Posts the tour form to path (group + "/tours/create" or a tour's page) with Save unless more names a command.</summary>
		static HttpResponseMessage Tour(Site site, string path, string code, string title, Guid[] lists, params string[] more)
		{
			// Code, title, summary, price, duration and departure are always sent and more follows
			// them. Save is appended only when more holds no SubmittedCommand, so passing Delete
			// replaces it.
			return site.PostFiles(path, new[] { "MainInformation.Code", code, "MainInformation.Title", title, "MainInformation.Summary", "Summary of " + title,
				"AdditionalInformation.Price", "123.5", "SearchInformation.Duration", lists[0].ToString(), "SearchInformation.DepartureLocation", lists[1].ToString() }
				.Concat(more.Contains("SubmittedCommand") ? more : more.Concat(new[] { "SubmittedCommand", "Save" })).ToArray());
		}

		[Fact]
		public void Group_gallery_image_is_added_recaptioned_and_removed()
		{
			var tag = Data.Tag();
			Lists(tag);
			using (var site = Site.Admin())
			{
				// The null after image makes Group send Site.Png as the gallery file; the edit
				// page is the group path plus /group.
				var edit = Group(site, "G " + tag, "Gallery.Caption", "First " + tag, "image", null) + "/group";
				var image = (Guid)Db.Scalar("SELECT ID FROM Images WHERE Caption = @p0", "First " + tag);
				Assert.Contains("/images/" + image + "/Thumbnail", site.Text(edit));
				Assert.Equal(HttpStatusCode.OK, site.Get("/images/" + image + "/Thumbnail").StatusCode);
				// Posting the image's ID in Gallery.IDs with a new caption keeps the image and
				// renames it.
				Made(site.PostFiles(edit, "GroupName", "G", "Description", "D", "Gallery.IDs", image.ToString(), "Gallery.Captions", "New " + tag, "Gallery.Caption", "", "SubmittedCommand", "Save"));
				Assert.Contains("value=\"New " + tag + "\"", site.Text(edit));
				// Leaving Gallery.IDs out drops the image, so its thumbnail must then return 404.
				Made(site.PostFiles(edit, "GroupName", "G", "Description", "D", "Gallery.Caption", "", "SubmittedCommand", "Save"));
				Assert.Equal(HttpStatusCode.NotFound, site.Get("/images/" + image + "/Thumbnail").StatusCode);
			}
		}

		[Fact]
		public void Layout_jquery_and_a_gallery_image_over_64_KB_are_served_whole()
		{
			var tag = Data.Tag();
			Lists(tag);
			var random = new Random();
			var png = new MemoryStream();
			using (var bitmap = new Bitmap(300, 300))
			{
				for (int x = 0; x < 300; x++)
					for (int y = 0; y < 300; y++)
						bitmap.SetPixel(x, y, Color.FromArgb(random.Next(0x1000000) | unchecked((int)0xFF000000)));
				bitmap.Save(png, ImageFormat.Png);
			}
			Assert.True(png.Length > 64 * 1024);
			using (var site = Site.Admin())
			{
				// jQuery from node_modules must also be served in full, checked in the same admin
				// session.
				Assert.Equal(HttpStatusCode.OK, site.Get("/node_modules/jquery/dist/jquery.min.js").StatusCode);
				Group(site, "G " + tag, png.ToArray(), "Gallery.Caption", "Big " + tag, "image", null);
				var image = (Guid)Db.Scalar("SELECT ID FROM Images WHERE Caption = @p0", "Big " + tag);
				var large = site.Get("/images/" + image + "/Large");
				var jpeg = large.Content.ReadAsByteArrayAsync().Result;
				// Content-Length must equal the bytes actually read, and the body must start and
				// end with the JPEG start and end markers, so a large image is not cut short.
				Assert.Equal(large.Content.Headers.ContentLength, jpeg.Length);
				Assert.True(jpeg.Length > 64 * 1024 && jpeg[0] == 0xFF && jpeg[1] == 0xD8 && jpeg[jpeg.Length - 2] == 0xFF && jpeg[jpeg.Length - 1] == 0xD9);
			}
		}

		[Fact]
		public void Groups_page_past_twenty()
		{
			var tag = Data.Tag();
			Lists(tag);
			// 21 groups are one more than a page holds. The two-digit padding makes 00 to 20 sort
			// in number order, and the leading space sorts ahead of letters and digits in ordinal
			// order, so these names come before the other groups.
			for (int i = 0; i < 21; i++)
				Db.Insert("TourGroups", "InternalName", " " + tag + " " + i.ToString("00"));
			using (var site = Site.Admin())
			{
				var first = site.Text("/tour-admin?sortkey=InternalName");
				// The trailing < pins the whole name. Page one shows 00 to 19, and 20 moves to
				// pagenum=1, the second page, which the first page must link to.
				Assert.Contains(tag + " 19<", first);
				Assert.DoesNotContain(tag + " 20<", first);
				Assert.Contains("pagenum=1", first);
				Assert.Contains(tag + " 20<", site.Text("/tour-admin?sortkey=InternalName&pagenum=1"));
			}
		}

		[Fact]
		public void Created_tour_shows_on_its_page_in_search_and_on_home_under_its_category()
		{
			var tag = Data.Tag();
			var lists = Lists(tag);
			using (var site = Site.Admin())
			{
				var group = Group(site, "G " + tag);
				// The category is sent in SearchInformation.Categories so the tour appears under
				// that heading on the home page.
				var tour = Made(Tour(site, group + "/tours/create", "N" + tag, "Trek " + tag, lists, "SearchInformation.Categories", lists[2].ToString()));
				Assert.Contains("Tour &#39;Trek " + tag + "&#39; for tour group &#39;G " + tag + "&#39; has been created.", site.Text(group + "/tours/" + tour));
				Assert.Contains(group + "/tours/" + tour, site.Text(group + "/tours"));
			}
			using (var visitor = new Site())
			{
				// Public links have the form /tours/{code}/{title with spaces turned into
				// hyphens}, for example Trek-{tag}.
				var link = "href=\"/tours/N" + tag + "/Trek-" + tag + "\"";
				Assert.Contains("Summary of Trek " + tag, visitor.Text("/tours/N" + tag + "/Trek-" + tag));
				Assert.Contains(link, visitor.Text("/search/basic?text=N" + tag));
				var home = visitor.Text("/home");
				// The link must come after the category's heading, not merely appear somewhere on
				// the page.
				var at = home.IndexOf("<h2>C " + tag + "</h2>", StringComparison.Ordinal);
				Assert.True(at > 0 && home.IndexOf(link, at, StringComparison.Ordinal) > at);
			}
		}

		[Fact]
		public void Taken_code_gets_a_suffix_with_an_alert_and_editing_keeps_a_code()
		{
			var tag = Data.Tag();
			var lists = Lists(tag);
			using (var site = Site.Admin())
			{
				var tours = Group(site, "G " + tag) + "/tours/";
				var first = Made(Tour(site, tours + "create", "K" + tag, "One", lists));
				// A second tour with a taken code is still created, but its code gains the suffix
				// -1 and its page shows a status alert.
				var page = site.Text(tours + Made(Tour(site, tours + "create", "K" + tag, "Two", lists)));
				Assert.Contains("status-alert", page);
				Assert.Contains("value=\"K" + tag + "-1\"", page);
				// Re-saving the first tour with its own code must not count as a clash, so its
				// code stays without a suffix.
				Made(Tour(site, tours + first, "K" + tag, "One edited", lists));
				page = site.Text(tours + first);
				Assert.Contains("&#39;One edited&#39; for tour group &#39;G " + tag + "&#39; has been saved.", page);
				Assert.Contains("value=\"K" + tag + "\"", page);
			}
		}

		[Fact]
		public void Tour_without_a_title_shows_the_form_again_with_its_message()
		{
			var tag = Data.Tag();
			using (var site = Site.Admin())
			{
				// An empty title fails validation: the form comes back with 200 instead of a
				// redirect, keeps the entered code and creates no Tours row.
				var response = Tour(site, Group(site, "G " + tag) + "/tours/create", "E" + tag, "", Lists(tag));
				Assert.Equal(HttpStatusCode.OK, response.StatusCode);
				Assert.Contains("The Title field is required.", Site.Body(response));
				Assert.Contains("value=\"E" + tag + "\"", Site.Body(response));
				Assert.Null(Db.Scalar("SELECT ID FROM Tours WHERE Code = @p0", "E" + tag));
			}
		}

		[Fact]
		public void Related_tours_and_destinations_are_saved_and_shown()
		{
			var tag = Data.Tag();
			var lists = Lists(tag);
			var destination = Db.Insert("Locations", "Name", "Dest " + tag);
			using (var site = Site.Admin())
			{
				var tours = Group(site, "G " + tag) + "/tours/";
				var first = Made(Tour(site, tours + "create", "A" + tag, "First", lists));
				var second = Made(Tour(site, tours + "create", "B" + tag, "Second", lists,
					"SearchInformation.RelatedTours", first.ToString(), "SearchInformation.DestinationLocations", destination.ToString()));
				var page = site.Text(tours + second);
				Assert.Contains("<option selected=\"selected\" value=\"" + first + "\">", page);
				Assert.Contains("<option selected=\"selected\" value=\"" + destination + "\">", page);
				// Only the second tour links the destination, so the advanced search must find B
				// and not A.
				var found = site.Text("/search/advanced?destination=" + destination);
				Assert.Contains("/tours/B" + tag + "/", found);
				Assert.DoesNotContain("/tours/A" + tag + "/", found);
			}
		}

		[Fact]
		public void Map_point_created_edited_and_deleted_leaves_the_tour()
		{
			var tag = Data.Tag();
			var lists = Lists(tag);
			using (var site = Site.Admin())
			{
				var group = Group(site, "G " + tag);
				var a = Point(site, group, "Pa" + tag);
				var b = Point(site, group, "Pb" + tag);
				// The group's second point gets SortOrder 1.
				Assert.Equal(1, Convert.ToInt32(Db.Scalar("SELECT SortOrder FROM MapPoints WHERE ID = @p0", b)));
				Made(site.Post(group + "/points/" + a, "Name", "Pc" + tag, "IsHighlight", "False", "SkipRouting", "false", "Latitude", "1", "Longitude", "2", "SubmittedCommand", "Save"));
				Assert.Contains("value=\"Pc" + tag + "\"", site.Text(group + "/points/" + a));
				// MapPoints is posted b then a, and the public page must list the points in that
				// posted order, so Pb comes before Pc, which is a's new name.
				Made(Tour(site, group + "/tours/create", "M" + tag, "Map", lists, "MapPoints", b.ToString(), "MapPoints", a.ToString()));
				var tour = site.Text("/tours/M" + tag + "/Map");
				Assert.True(tour.IndexOf("Pb" + tag, StringComparison.Ordinal) > 0 && tour.IndexOf("Pc" + tag, StringComparison.Ordinal) > tour.IndexOf("Pb" + tag, StringComparison.Ordinal));
				// Deleting a point redirects to the group's point list and also removes the point
				// from the tour that used it, leaving b.
				Assert.EndsWith(group + "/points", site.Post(group + "/points/" + a, "SubmittedCommand", "Delete").Headers.Location.OriginalString);
				Assert.DoesNotContain(group + "/points/" + a, site.Text(group + "/points"));
				tour = site.Text("/tours/M" + tag + "/Map");
				Assert.DoesNotContain("Pc" + tag, tour);
				Assert.Contains("Pb" + tag, tour);
			}
		}

		[Fact]
		public void Deleting_a_tour_removes_it_and_its_links()
		{
			var tag = Data.Tag();
			var lists = Lists(tag);
			using (var site = Site.Admin())
			{
				var tours = Group(site, "G " + tag) + "/tours";
				// The tour gets a category, a captioned gallery image and a topFive file, each
				// null sending Site.Png, so the delete has rows to clear in each linked table.
				var tour = Made(Tour(site, tours + "/create", "X" + tag, "Gone", lists, "SearchInformation.Categories", lists[2].ToString(), "image", null, "Gallery.Caption", "c", "topFive", null));
				// The second tour lists the first as related, which makes a RelatedTours row
				// pointing at it.
				var other = Made(Tour(site, tours + "/create", "Y" + tag, "Stays", lists, "SearchInformation.RelatedTours", tour.ToString()));
				// Delete posts the whole tour form with SubmittedCommand Delete and redirects to
				// the group's tour list. The public URL then redirects instead of rendering.
				Assert.EndsWith(tours, Tour(site, tours + "/" + tour, "X" + tag, "Gone", lists, "SubmittedCommand", "Delete").Headers.Location.OriginalString);
				Assert.Equal(HttpStatusCode.Found, site.Get("/tours/X" + tag + "/Gone").StatusCode);
				// COUNT(*) comes back as a long, hence 0L.
				foreach (var sql in new[] { "Tours WHERE ID", "Images WHERE TourID", "TourCategoryOrders WHERE TourID", "RelatedTours WHERE RelatedTourID" })
					Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM " + sql + " = @p0", tour));
				// The tour that referred to the deleted one must still render.
				Assert.Contains("Stays", site.Text(tours + "/" + other));
			}
		}

		[Fact]
		public void Deleting_a_group_removes_its_tours_and_points()
		{
			var tag = Data.Tag();
			var lists = Lists(tag);
			using (var site = Site.Admin())
			{
				var group = Group(site, "G " + tag);
				// The tour uses a map point, so the group delete has both tours and points to
				// remove.
				Made(Tour(site, group + "/tours/create", "Z" + tag, "Zed", lists, "MapPoints", Point(site, group, "P" + tag).ToString()));
				Assert.EndsWith("/tour-admin", site.Post(group + "/group", "SubmittedCommand", "Delete").Headers.Location.OriginalString);
				Assert.Contains("Tour Group &#39;G " + tag + "&#39; has been deleted.", site.Text("/tour-admin"));
				foreach (var sql in new[] { "TourGroups WHERE ID", "Tours WHERE TourGroupID", "MapPoints WHERE TourGroupID" })
					Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM " + sql + " = @p0", Guid.Parse(group.Split('/').Last())));
			}
		}
	}

	/// <summary>
	/// xUnit runs this collection by itself, never in parallel with other tests.
	/// </summary>
	[CollectionDefinition("Alone", DisableParallelization = true)]
	public class AloneCollection { }

	/// <summary>Runs alone, since it empties the shared Durations list for a moment.</summary>
	[Collection("Alone")]
	public class AdminTourMissingDataTests
	{
		[Fact]
		public void Tour_groups_warn_while_durations_are_empty()
		{
			var keep = "Durations_" + Data.Tag();
			// Lists is called so that locations and categories exist, leaving durations as the
			// only missing list the pages can warn about.
			AdminTourTests.Lists(keep);
			// The current durations are copied into a table named after the tag before they are
			// deleted.
			Db.Exec("CREATE TABLE " + keep + " AS SELECT * FROM Durations; DELETE FROM Durations");
			try
			{
				using (var site = Site.Admin())
					foreach (var path in new[] { "/tour-admin", "/tour-admin/new" })
					{
						var page = site.Text(path);
						Assert.Contains("You have not yet created any durations. <a href=\"/list-admin/durations\">", page);
						Assert.DoesNotContain("any locations", page);
					}
			}
			finally
			{
				// Restoring in finally puts the durations back even when an assertion fails;
				// without it, later tests would keep hitting the warning.
				Db.Exec("INSERT INTO Durations SELECT * FROM " + keep + "; DROP TABLE " + keep);
			}
		}
	}
}
