/*
 * Starts forms with client validation turned on once per request, tracked in a request store, and
 * writes labels bound to field ids.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Flow.WebPortal.Entities;
using System.Web.Mvc.Html;

namespace ElbeVel.Web.Extensions.UI
{
	public static class FormExtensions
	{
		public static MvcForm Form(this HtmlHelper html, bool multipart = false, bool post = true)
		{
			return Form(html, null, null, multipart, post);
		}

		private static readonly Storage.RequestStore<bool?> FormScriptsAdded = new Storage.RequestStore<bool?>("FormScriptsAdded");

		public static MvcForm Form(this HtmlHelper html, string action, string controller, bool multipart = false, bool post = true)
		{
			// The store holds null until the first form is started, hence the comparison with
			// true.
			if (FormScriptsAdded.GetValue() != true)
			{
				html.EnableClientValidation();

				FormScriptsAdded.SetValue(true);
			}

			// The multipart encoding is needed for file upload fields.
			return html.BeginForm(action, controller, post ? FormMethod.Post : FormMethod.Get, multipart ? new { enctype = "multipart/form-data" } : null);
		}

		public static MvcHtmlString Label(this HtmlHelper html, string expression, string content, object htmlAttributes = null)
		{
			TagBuilder builder = new TagBuilder("label");

			if (htmlAttributes != null)
			{
				builder.MergeAttributes(new RouteValueDictionary(htmlAttributes));
			}

			// Dots become the id dot replacement so "for" matches generated ids; "Address.City"
			// gives "Address_City" with the default underscore. The true argument overrides any
			// "for" passed in htmlAttributes.
			builder.MergeAttribute("for", expression.Replace(".", builder.IdAttributeDotReplacement), true);
			builder.SetInnerText(content);

			return MvcHtmlString.Create(builder.ToString(TagRenderMode.Normal));
		}
	}
}
