/*
 * Tests of admin sign-in, return-URL handling, preview redirects and the subscriptions CSV export,
 * each driven through Site. The returnUrl and preview cases pair one local path with two off-site
 * forms: a protocol-relative URL, and one starting with a slash and then a backslash, plain or
 * percent-encoded. Only the local path may be followed.
 */
using System;
using System.Net;
using Xunit;

namespace ElbeVel.Web.Tests
{
	public class AdminLoginTests
	{
		[Fact]
		public void Wrong_password_shows_the_alert_and_the_right_one_reaches_the_splash()
		{
			using (var site = new Site())
			{
				// The response body for the wrong password must carry the alert text.
				var wrong = Site.Body(site.Post("/admin/login", "Email", "admin@example.com", "Password", "wrong"));
				Assert.Contains("The login credentials specified were invalid.", wrong);
				var splash = site.Post("/admin/login", "Email", "admin@example.com", "Password", "admin");
				// This checks the path of the request the final response answers, not a Location
				// header.
				Assert.EndsWith("/admin/splash", splash.RequestMessage.RequestUri.AbsolutePath);
				Assert.Contains("Signed in as admin@example.com", Site.Body(splash));
			}
		}

		[Fact]
		public void Authorize_redirects_to_the_login_which_follows_only_a_local_returnUrl()
		{
			// Without a sign-in, the admin list must answer 302, with the path URL-encoded into
			// ReturnUrl.
			using (var site = new Site(false))
			{
				var response = site.Get("/cms-admin/pages");
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("/admin/login?ReturnUrl=%2fcms-admin%2fpages", response.Headers.Location.OriginalString);
				// The login form must carry the return path as a field value.
				Assert.Contains("value=\"/cms-admin/pages\"", site.Text(response.Headers.Location.OriginalString));
				// Both off-site targets must be ignored, and the login lands on the splash
				// instead.
				foreach (var offSite in new[] { "//example.com/x", "/\\example.com/x" })
					Assert.Equal("/admin/splash", site.Post("/admin/login", "Email", "admin@example.com", "Password", "admin", "returnUrl", offSite).Headers.Location.OriginalString);
				var local = site.Post("/admin/login", "Email", "admin@example.com", "Password", "admin", "returnUrl", "/cms-admin/pages");
				Assert.Equal("/cms-admin/pages", local.Headers.Location.OriginalString);
			}
		}

		[Fact]
		public void Preview_redirects_to_a_local_path_and_refuses_another_host()
		{
			using (var site = Site.Admin())
			{
				Assert.Equal("/terms", site.Get("/admin/preview?target=/terms").Headers.Location.OriginalString);
				// %5C is an encoded backslash.
				foreach (var offSite in new[] { "//example.com/x", "/%5Cexample.com/x" })
				{
					var refused = site.Get("/admin/preview?target=" + offSite);
					Assert.Equal(HttpStatusCode.OK, refused.StatusCode);
					// A refused target answers 200 with an empty body instead of redirecting.
					Assert.Equal("", Site.Body(refused));
				}
			}
		}

		[Fact]
		public void Subscriptions_csv_holds_each_subscription_with_its_unsubscribe_url()
		{
			var email = Data.Tag() + "@example.com";
			var id = Db.Insert("Subscriptions", "Email", email, "TimeSubscribed", DateTime.Now);
			using (var site = Site.Admin())
			{
				Assert.Contains("<form action=\"/admin/subscriptions\" method=\"post\">", site.Text("/admin/subscriptions"));
				var csv = site.Post("/admin/subscriptions");
				Assert.StartsWith("Subscriptions-", csv.Content.Headers.ContentDisposition.FileName);
				Assert.Contains(email + ",", Site.Body(csv));
				// Each row must hold the unsubscribe URL built from Site.Url and the
				// subscription's ID.
				Assert.Contains(Site.Url + "/unsubscribe?id=" + id, Site.Body(csv));
			}
		}
	}
}
