/*
 * Passes one status message from a controller to the next rendered view through TempData, so it
 * survives a redirect. StatusDisplay renders it as an HTML-encoded div, styled as either an alert
 * or a plain message.
 */
using System.Web;
using System.Web.Mvc;

namespace ElbeVel.Web.Extensions.UI
{
	public static class StatusDisplayExtensions
	{
		public static void SetStatus(this Controller controller, string format, params object[] args)
		{
			SetStatusCore(controller, string.Format(format, args), false);
		}

		public static void SetAlert(this Controller controller, string format, params object[] args)
		{
			SetStatusCore(controller, string.Format(format, args), true);
		}

		private static void SetStatusCore(Controller controller, string message, bool isAlert)
		{
			// The first character flags the kind: SetAlert("Saved {0} items", 3) stores "1Saved 3
			// items".
			controller.TempData["StatusDisplay"] = string.Format("{0}{1}", isAlert ? "1" : "0", message);
		}

		public static MvcHtmlString StatusDisplay(this HtmlHelper html)
		{
			var message = (string)html.ViewContext.TempData["StatusDisplay"];

			if (message == null)
				return MvcHtmlString.Create("");

			var isAlert = message[0] == '1';
			var content = message.Substring(1);

			TagBuilder builder = new TagBuilder("div");

			builder.AddCssClass(isAlert ? "status-alert" : "status-message");
			builder.InnerHtml = html.Encode(content);

			return MvcHtmlString.Create(builder.ToString());
		}
	}
}
