/*
 * Writes navigation links that get the selected CSS class when their link text equals the text
 * stored in ViewData. Main links compare against "PageSelectedLink" and sub-navigation links
 * against "SubnavSelectedLink". Matching is by displayed text, exact and case-sensitive.
 */
using System.Web;
using System.Web.Mvc;
using System.Web.Mvc.Html;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Extensions.UI
{
	public static class NavExtensions
	{
		public static MvcHtmlString NavLink(this HtmlHelper html, string content, string action, string controller, string selectedCssClass = "selected")
		{
			if (content == (string)html.ViewData["PageSelectedLink"])
			{
				return html.ActionLink(content, action, controller, null, new { @class = selectedCssClass });
			}

			return html.ActionLink(content, action, controller);
		}

		/// <summary>
		/// A null controller targets the current controller.
		/// </summary>
		public static MvcHtmlString SubNavLink(this HtmlHelper html, string content, string action, string controller = null, string selectedCssClass = "selected")
		{
			if (content == (string)html.ViewData["SubnavSelectedLink"])
			{
				return html.ActionLink(content, action, controller, null, new { @class = selectedCssClass });
			}

			return html.ActionLink(content, action, controller);
		}
	}
}
