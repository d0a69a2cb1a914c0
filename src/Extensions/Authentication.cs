/*
 * Holds the current user for each request under the key "CurrentUser" and lets views print that
 * user's email, HTML-encoded.
 */
using System.Web;
using System.Web.Mvc;

using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Extensions
{
	public static class Authentication
	{
		public static readonly Storage.RequestStore<UserLogin> CurrentUser = new Storage.RequestStore<UserLogin>("CurrentUser");

		public static HtmlString Username(this HtmlHelper html)
		{
			return new HtmlString(HttpUtility.HtmlEncode(CurrentUser.GetValue().Email));
		}
	}
}
