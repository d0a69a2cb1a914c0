/*
 * Renders data grids. Table writes the table element, or an empty-list message when there are no
 * items, and hands an MvcTable to the content callback. That callback writes header cells, body
 * rows and a footer pager. Pager computes the page count and builds Prev and Next links by
 * rewriting the page index parameter of the current request URL through QueryLink.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Web;
using System.Text.RegularExpressions;
using System.Web.Mvc;
using Endev.Dynamics;
using Endev.Base;

namespace ElbeVel.Web.Extensions.UI
{
	public static class TableExtensions
	{
		public static void Table<TItem>(this HtmlHelper html, IEnumerable<TItem> source, Action<MvcTable<TItem>> content)
		{
			// Any enumerates the source, and TableBody enumerates it again, so a lazy query runs
			// twice.
			if (source.Any())
			{
				TagBuilder builder = new TagBuilder("table");
				builder.MergeAttribute("cellpadding", "0");
				builder.MergeAttribute("cellspacing", "0");
				builder.AddCssClass("datagrid");

				html.ViewContext.Writer.Write(builder.ToString(TagRenderMode.StartTag));

				content(new MvcTable<TItem>(html, source));

				html.ViewContext.Writer.Write(builder.ToString(TagRenderMode.EndTag));
			}
			else
			{
				html.ViewContext.Writer.Write(@"<div class=""empty-list"">There are no items to display.</div>");
			}
		}

		public static MvcHtmlString Pager(this HtmlHelper html, int pageIndex, int pageSize, int totalCount)
		{
			// Rounds up: 45 items at 20 per page give (45 + 19) / 20 = 3 pages. pageSize must be
			// above zero.
			int numPages = (totalCount + pageSize - 1) / pageSize;

			if (numPages <= 1)
				return MvcHtmlString.Create("");

			StringWriter w = new StringWriter();

			w.Write(" <div class=\"pager\"> ");

			if (pageIndex <= 0)
			{
				w.Write(" <a class=\"disabled prev\">Prev</a> ");
			}
			else
			{
				w.Write(" <a href=\"{0}\" class=\"prev\">Prev</a> ", HttpUtility.HtmlAttributeEncode(QueryLink(Keys.PageIndex, pageIndex - 1)));
			}

			// Shown one-based, so index 0 reads "Page 1 of 3".
			w.Write(string.Format(" Page {0} of {1} ", pageIndex + 1, numPages));

			if (pageIndex >= numPages - 1)
			{
				w.Write(" <a class=\"disabled next\">Next</a> ");
			}
			else
			{
				w.Write(" <a href=\"{0}\" class=\"next\">Next</a> ", HttpUtility.HtmlAttributeEncode(QueryLink(Keys.PageIndex, pageIndex + 1)));
			}

			w.Write(" </div> ");

			return MvcHtmlString.Create(w.ToString());
		}

		private static string QueryLink(string key, object value)
		{
			// Removes any existing pair for the key, keeping the leading ? or & only when more
			// parameters follow. "/list?k=2&s=a" becomes "/list?s=a" and then gets "&k=3" added,
			// while "/list?s=a&k=2" drops "&k=2" whole.
			var rawUrl = Regex.Replace(HttpContext.Current.Request.RawUrl, "(?<start>\\?|&)" + key + "=[^&]*(?<end>&|$)", delegate(Match m)
			{
				return m.Groups["end"].Length > 0 ? m.Groups["start"].Value : "";
			});

			return string.Format("{0}{1}{2}={3}", rawUrl, !rawUrl.Contains("?") ? "?" : "&", key, value);
		}
	}

	public class MvcTable<TItem>
	{
		private readonly HtmlHelper Html;

		private readonly IEnumerable<TItem> Source;

		private readonly ModelMetadata Metadata;

		public MvcTable(HtmlHelper html, IEnumerable<TItem> source)
		{
			Html = html;
			Source = source;
			Metadata = ModelMetadataProviders.Current.GetMetadataForType(() => default(TItem), typeof(TItem));
		}

		public MvcHtmlString HeaderColumn<TValue>(System.Linq.Expressions.Expression<Func<TItem, TValue>> expression)
		{
			var name = Expr.Name(expression);
			// Throws when the expression names no property of TItem.
			var property = Metadata.Properties.First(p => p.PropertyName == name);

			// The header shows the display name passed through FromPascalCase, and the sort
			// attribute holds the property name.
			return MvcHtmlString.Create(string.Format(@"<th sort=""{1}"">{0}</th>", HttpUtility.HtmlAttributeEncode(property.GetDisplayName().FromPascalCase()), HttpUtility.HtmlAttributeEncode(name)));
		}

		public MvcHtmlString Pager(int colspan, int pageIndex, int pageSize, int totalCount)
		{
			var pager = TableExtensions.Pager(Html, pageIndex, pageSize, totalCount).ToHtmlString();

			if (pager.IsContent())
			{
				// The footer cell spans colspan columns so the pager runs under the whole table;
				// with one page or fewer, nothing is written.
				return MvcHtmlString.Create("<tfoot><tr><td colspan=\"" + colspan + "\">" + pager + "</td></tr></tfoot>");
			}
			else
			{
				return MvcHtmlString.Create("");
			}
		}

		public void TableHead(Action content)
		{
			Html.ViewContext.Writer.Write("<thead><tr>");
			content();
			Html.ViewContext.Writer.Write("</tr></thead>");
		}

		public void TableBody(Action<TItem> selector)
		{
			Html.ViewContext.Writer.Write("<tbody>");

			foreach (var item in Source)
			{
				selector(item);
			}

			Html.ViewContext.Writer.Write("</tbody>");
		}
	}
}
