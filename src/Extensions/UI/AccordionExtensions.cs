/*
 * Renders an accordion from items that a controller put in ViewData with SetAccordionData, which
 * must run first. Unselected items render collapsed through collapsedSelector. The selected item,
 * matched by reference, renders expanded through expandedSelector, which is given no item.
 */
using System;
using System.Collections.Generic;
using System.Web;
using System.Web.Mvc;

namespace ElbeVel.Web.Extensions.UI
{
	public static class AccordionExtensions
	{
		private const string ItemsKey = "PageAccordionItems";
		private const string SelectedItemKey = "PageAccordionSelectedItem";

		public static void Accordion<TItem>(this HtmlHelper html, Action<TItem> collapsedSelector, Action expandedSelector, Action createSelector)
			where TItem : class
		{
			var writer     = html.ViewContext.Writer;
			// If SetAccordionData was not called, this is null and the loop below throws.
			var items      = (IEnumerable<TItem>)html.ViewData[ItemsKey];
			var selectedItem = (TItem)html.ViewData[SelectedItemKey];

			writer.Write(@"<div class=""accordion"">");

			bool isSelected = false;

			foreach (var item in items)
			{
				if (object.ReferenceEquals(item, selectedItem))
				{
					writer.Write(@"<div class=""expanded"">");
					expandedSelector();
					writer.Write("</div>");

					isSelected = true;
				}
				else
				{
					writer.Write(@"<div class=""collapsed"">");
					collapsedSelector(item);
					writer.Write("</div>");
				}
			}

			// With no selected item, an expanded block is appended after the list. With one, a
			// collapsed block from createSelector is appended instead, so one expanded block is
			// written when the selected item occurs once in items.
			if (!isSelected)
			{
				writer.Write(@"<div class=""expanded"">");
				expandedSelector();
				writer.Write("</div>");
			}
			else
			{
				writer.Write(@"<div class=""collapsed"">");
				createSelector();
				writer.Write("</div>");
			}

			writer.Write("</div>");
		}

		public static void SetAccordionData<TItem>(this Controller controller, IEnumerable<TItem> items, TItem selectedItem = null)
			where TItem : class
		{
			controller.ViewData[ItemsKey] = items;
			controller.ViewData[SelectedItemKey] = selectedItem;
		}
	}
}
