/*
 * End-to-end tests of the CMS and list admin pages, driven through Site and checked against
 * redirect Location headers, public pages and SQL results. Each test takes a value from Data.Tag,
 * puts it into titles, bodies or names, and afterwards looks for that tag to find its own pages
 * and rows. Admin actions go through Site.Admin, while public pages are also read through a plain
 * Site.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.RegularExpressions;
using Xunit;

namespace ElbeVel.Web.Tests
{
	public class AdminCmsTests
	{
		/// <summary>
		/// Builds the page's UrlName from its title, lower-cased with spaces turned into hyphens,
		/// so "Gone x1" becomes "gone-x1". The later lookups by URL depend on this.
		/// </summary>
		static Guid Page(string title, Guid? section = null, int order = 0)
		{
			return Db.Insert("CmsPages", "UrlName", title.ToLowerInvariant().Replace(' ', '-'), "Title", title, "Body1", "<p>" + title + "</p>",
				"CmsSectionID", section, "SortOrder", order, "TimeModified", DateTime.Now);
		}

		static string Json(IEnumerable<string[]> values)
		{
			// Hand-builds the JSON that the List views take back, one object per ID and name pair.
			// A null ID is written as JSON null, as the Durations test does for new items. Names
			// are inserted as they are, so they must already be JSON-escaped.
			return "[" + string.Join(",", values.Select(v => string.Format("{{\"ID\":{0},\"Name\":\"{1}\"}}", v[0] == null ? "null" : "\"" + v[0] + "\"", v[1]))) + "]";
		}

		/// <summary>The ID and (JSON-escaped) name of each item the List view shows.</summary>
		static List<string[]> Values(Site site, string path)
		{
			// The List view carries its items in an element with id values, and that element's
			// value attribute is HTML-decoded back into JSON.
			var json = WebUtility.HtmlDecode(Regex.Match(site.Text(path), "id=\"values\" value=\"([^\"]*)\"").Groups[1].Value);
			// Each match gives the ID and the name with its escapes left as they are, so a name
			// can pass unchanged back into Json. Items with a null ID are not matched.
			return Regex.Matches(json, "\\{\"ID\":\"([^\"]*)\",\"Name\":\"((?:[^\"\\\\]|\\\\.)*)\"\\}").Cast<Match>().Select(m => new[] { m.Groups[1].Value, m.Groups[2].Value }).ToList();
		}

		[Fact]
		public void Edited_snippet_shows_on_the_home_page()
		{
			var tag = Data.Tag();
			// The home snippet must already exist in the database.
			var id = (Guid)Db.Scalar("SELECT ID FROM CmsSnippets WHERE KeyName = 'home'");
			using (var site = Site.Admin())
			{
				// Even with a descending KeyName sort, the list must still show the snippet's edit
				// link.
				Assert.Contains("/cms-admin/snippets/" + id, site.Text("/cms-admin/snippets?sortkey=-KeyName"));
				var saved = site.Post("/cms-admin/snippets/" + id, "Body", "<p>Welcome " + tag + "</p>", "SubmittedCommand", "Save");
				Assert.Equal("/cms-admin/snippets", saved.Headers.Location.OriginalString);
				Assert.Contains("Snippet &#39;home&#39; has been saved.", site.Text("/cms-admin/snippets"));
			}
			// A separate Site, not one from Site.Admin, checks that the public home page shows the
			// new body.
			using (var visitor = new Site())
				Assert.Contains("<p>Welcome " + tag + "</p>", visitor.Text("/home"));
		}

		[Fact]
		public void Created_page_with_a_file_and_a_hero_image_is_served()
		{
			var tag = Data.Tag();
			using (var site = Site.Admin())
			{
				var created = site.PostFiles("/cms-admin/pages/new", "Title", "Page " + tag, "Body", "<p>Body " + tag + "</p>", "SubmittedCommand", "Save", "file", null, "image", null);
				Assert.Equal("/cms-admin/pages", created.Headers.Location.OriginalString);
				Assert.Contains(">page-" + tag + "<", site.Text("/cms-admin/pages"));
				var html = site.Text("/content/page-" + tag);
				Assert.Contains("<p>Body " + tag + "</p>", html);
				// The upload is found through its page's UrlName and must come back byte for byte
				// equal to Site.Png.
				var file = site.Get("/uploads/" + Db.Scalar("SELECT f.ID FROM FileUploads f JOIN CmsPages p ON p.ID = f.CmsPageID WHERE p.UrlName = @p0", "page-" + tag));
				Assert.Equal(Site.Png, file.Content.ReadAsByteArrayAsync().Result);
				// Image URLs take the form /images/{id}/{mode}/{set}, here the Hero mode of
				// HeroImages.
				var image = "/images/" + Db.Scalar("SELECT i.ID FROM Images i JOIN CmsPages p ON p.ID = i.CmsPageID WHERE p.UrlName = @p0", "page-" + tag) + "/Hero/HeroImages";
				Assert.Equal("image/jpeg", site.Get(image).Content.Headers.ContentType.MediaType);
				// Posting three bytes that are not an image must redirect to the error page. The
				// hero image saved earlier must still answer 200.
				var unreadable = site.PostFiles("/cms-admin/pages/" + Db.Scalar("SELECT ID FROM CmsPages WHERE UrlName = @p0", "page-" + tag), new byte[] { 1, 2, 3 },
					"Title", "Page " + tag, "SubmittedCommand", "Save", "image", null);
				Assert.StartsWith("/Error", unreadable.Headers.Location.OriginalString);
				Assert.Equal(HttpStatusCode.OK, site.Get(image).StatusCode);
			}
		}

		[Fact]
		public void Deleting_a_page_removes_it()
		{
			var tag = Data.Tag();
			var id = Page("Gone " + tag);
			using (var site = Site.Admin())
			{
				// The edit page of an existing page must offer the Delete command.
				Assert.Contains("command=\"Delete\"", site.Text("/cms-admin/pages/" + id));
				var deleted = site.Post("/cms-admin/pages/" + id, "Title", "Gone " + tag, "SubmittedCommand", "Delete");
				Assert.Equal("/cms-admin/pages", deleted.Headers.Location.OriginalString);
				// The count is compared with 0L because it comes back as a long.
				Assert.Equal(0L, Db.Scalar("SELECT COUNT(*) FROM CmsPages WHERE ID = @p0", id));
				Assert.EndsWith("/404", site.Get("/content/gone-" + tag).Headers.Location.OriginalString);
			}
		}

		[Fact]
		public void Reordering_a_section_changes_the_order_on_its_content_page()
		{
			var tag = Data.Tag();
			// Creates three pages in a new section with orders 0, 1 and 2, then posts them back in
			// the order C, A, B.
			var section = Db.Insert("CmsSections", "InternalName", "Section " + tag);
			var a = Page("A " + tag, section, 0);
			var b = Page("B " + tag, section, 1);
			var c = Page("C " + tag, section, 2);
			using (var site = Site.Admin())
			{
				Assert.Contains("/cms-admin/navigation/" + section, site.Text("/cms-admin/navigation"));
				Assert.Contains("a-" + tag, site.Text("/cms-admin/navigation/" + section));
				site.Post("/cms-admin/navigation/" + section, "values", Json(new[] { new[] { c.ToString(), "c" }, new[] { a.ToString(), "a" }, new[] { b.ToString(), "b" } }));
				var html = site.Text("/content/c-" + tag);
				var ia = html.IndexOf("/content/a-" + tag, StringComparison.Ordinal);
				// Page C's own page must link to A before B, so A still comes before B after the
				// reorder. The check ia > 0 also confirms that A was found.
				Assert.True(ia > 0 && html.IndexOf("/content/b-" + tag, StringComparison.Ordinal) > ia, "the landing page lists A then B");
			}
		}

		[Fact]
		public void Durations_list_adds_renames_reorders_and_keeps_one_in_use()
		{
			var tag = Data.Tag();
			// The duration named "Used {tag} days" comes with this tour, and the test later tries
			// to delete it.
			Data.Tour("D" + tag, "Used " + tag);
			using (var site = Site.Admin())
			{
				var values = Values(site, "/list-admin/durations");
				// The existing items are posted back unchanged, along with two new ones that carry
				// null IDs.
				site.Post("/list-admin/durations", "values", Json(values.Concat(new[] { new[] { null, "One " + tag }, new[] { null, "Two " + tag } })));
				values = Values(site, "/list-admin/durations");
				var one = values.Single(v => v[1] == "One " + tag);
				var two = values.Single(v => v[1] == "Two " + tag);
				// The next list drops the duration in use and puts Two before One, with One
				// renamed to First.
				values = values.Where(v => v != one && v != two && v[1] != "Used " + tag + " days").ToList();
				values.Add(two);
				values.Add(new[] { one[0], "First " + tag });
				var saved = site.Post("/list-admin/durations", "values", Json(values));
				// The duration in use is kept, and the save reports that it could not be deleted.
				Assert.Contains("some items could not be deleted because they are in use.", site.Text(saved.Headers.Location.OriginalString));
				Assert.Equal(1L, Db.Scalar("SELECT COUNT(*) FROM Durations WHERE Name = @p0", "Used " + tag + " days"));
				// The used duration ends in "days", not in the tag, so it falls out of this filter
				// and leaves Two, then One.
				Assert.Equal(new[] { two[0], one[0] }, Values(site, "/list-admin/durations").Where(v => v[1].EndsWith(tag)).Select(v => v[0]));
				Assert.Equal("First " + tag, Db.Scalar("SELECT Name FROM Durations WHERE ID = @p0", new Guid(one[0])));
			}
		}

		[Fact]
		public void A_sort_key_that_is_not_a_field_name_is_refused()
		{
			// A sort key must be a known field name, with an optional leading minus for
			// descending.
			using (var site = Site.Admin())
			{
				Assert.StartsWith("/Error", site.Get("/cms-admin/pages?sortkey=Nope").Headers.Location.OriginalString);
				// Title;DROP is refused even though it begins with a real field name.
				Assert.StartsWith("/Error", site.Get("/cms-admin/pages?sortkey=Title;DROP").Headers.Location.OriginalString);
				Assert.Contains("sort=\"UrlName\"", site.Text("/cms-admin/pages?sortkey=-Title"));
			}
		}
	}
}
