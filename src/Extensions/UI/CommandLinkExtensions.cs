/*
 * Renders links that submit their enclosing form after jQuery validation, optionally carrying a
 * command name. The controller reads that name back from the hidden SubmittedCommand field with
 * GetSubmittedCommand. The client script is added once per view, on the first CommandLink call,
 * guarded by a ViewData flag. PreviewLink opens a preview window and saves the form.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace ElbeVel.Web.Extensions.UI
{
	public static class CommandLinkExtensions
	{
		private const string SubmittedCommandID   = "SubmittedCommand";

		private const string CommandLinkMethodName = "SubmitCommandLink";

		/// <summary>
		/// Without a command attribute the hidden field is removed, so a command set by an earlier
		/// click is not posted again.
		/// </summary>
		private const string CommandLinkScript =
@"
			SubmitCommandLink = function () {
				var button = $(this);

				var form = button.closest('form');
				form.validate();
				if (!form.valid())
					return false;

				var command = button.attr('command');

				var submittedCommand = form.find('#SubmittedCommand');
				if (command) {
					if (!submittedCommand.length)
						submittedCommand = $('<input type=\'hidden\' id=\'SubmittedCommand\' name=\'SubmittedCommand\' />').prependTo(form);
					submittedCommand.val(command);
				} else {
					submittedCommand.remove();
				}

				form[0].submit();
			}";

		private static void AddCommandLinkScript(HtmlHelper html)
		{
			if (!html.ViewData.ContainsKey("CommandLinkScript"))
			{
				html.AddScriptBlock(CommandLinkScript);
				html.ViewData["CommandLinkScript"] = true;
			}
		}

		public static HtmlString CommandLink(this HtmlHelper html, string content, string className = null, string commandName = null, string confirmText = null)
		{
			AddCommandLinkScript(html);

			TagBuilder builder = new System.Web.Mvc.TagBuilder("a");

			// Clicks made before the script is defined do nothing and return false.
			var script = string.Format(@"return typeof({0}) != ""undefined"" && {0}.apply(this, arguments);", CommandLinkMethodName);

			if (confirmText != null)
			{
				// Single quotes become double quotes so the text cannot end the JavaScript string:
				// "Delete this tour's dates?" shows as Delete this tour"s dates?
				script = string.Format(@"if (!confirm('{0}')) return false; ", confirmText.Replace("'", "\"")) + script;
			}

			builder.MergeAttributes(new RouteValueDictionary
				{
					{ "href"   , @"javascript:;"},
					{ "onclick", script         },
				});

			if (className != null) builder.AddCssClass(className);

			if (commandName != null) builder.MergeAttribute("command", commandName);

			// Content is inserted as raw HTML, not encoded.
			builder.InnerHtml = content;

			return new HtmlString(builder.ToString());
		}

		public static string GetSubmittedCommand(this Controller controller)
		{
			return controller.Request.Form[SubmittedCommandID];
		}

		public static HtmlString PreviewLink(this HtmlHelper html)
		{
			if (html.ViewData["PreviewUrl"] != null)
			{
				TagBuilder builder = new System.Web.Mvc.TagBuilder("a");

				builder.MergeAttribute("href", "javascript:;");
				// Opens the preview in a window named "preview", then triggers mousedown and click
				// on the form's first .button element.
				builder.MergeAttribute("onclick", "window.open('/admin/preview?target=" + HttpUtility.UrlEncode(html.ViewData["PreviewUrl"].ToString()) + "', 'preview'); $(this).closest('form').find('.button:first').mousedown().click();");
				builder.SetInnerText("Save & View");

				return new HtmlString(builder.ToString());
			}

			return new HtmlString("");
		}
	}
}
