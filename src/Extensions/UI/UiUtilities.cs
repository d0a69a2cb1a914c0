/*
 * PagedResult carries one page of items with the paging numbers the pager needs, and enumerates
 * only that page. ToPagedResult fills it from a query. ToSelectList turns items into dropdown
 * options, marking the one whose value equals the current value.
 */
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Endev.Base;

namespace ElbeVel.Web.Extensions.UI
{
	public class PagedResult<TItem> : IEnumerable<TItem>
	{
		public TItem[] Items { get; private set; }

		public int PageIndex { get; private set; }

		public int PageSize { get;  private set; }

		public int TotalCount { get; private set; }

		public PagedResult(TItem[] items, int pageIndex, int pageSize, int totalCount)
		{
			Items = items;
			PageIndex = pageIndex;
			PageSize = pageSize;
			TotalCount = totalCount;
		}

		public IEnumerator<TItem> GetEnumerator()
		{
			return Items.AsEnumerable().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}

	public static class DataExtensions
	{
		public static PagedResult<TItem> ToPagedResult<TItem>(this IQueryable<TItem> source, int pageIndex, int pageSize)
		{
			// Counts the whole query first, as a separate query over all rows before paging.
			var totalCount = source.Count();

			if (pageIndex != 0)
				source = source.Skip(pageIndex * pageSize);

			// Page 2 at 20 per page skips 40 and takes items 41 to 60.
			source = source.Take(pageSize);

			return new PagedResult<TItem>(source.ToArray(), pageIndex, pageSize, totalCount);
		}
		
		public static IEnumerable<SelectListItem> ToSelectList<TSource, TValue>(this IEnumerable<TSource> source, System.Func<TSource, TValue> valueSelector, System.Func<TSource, string> textSelector, TValue currentValue)
		{
			// Select is lazy, so the selectors run again on each enumeration.
			return source.Select(s =>
			{
				var value = valueSelector(s);

				return new SelectListItem
				{
					Value = value.ToString(),
					Text = textSelector(s),
					Selected = object.Equals(value, currentValue),
				};
			});
		}
	}
}
