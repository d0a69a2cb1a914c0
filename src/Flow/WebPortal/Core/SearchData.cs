/*
 * Builds tour searches as queries against the current request's context. Each public method
 * narrows Database.Tours and hands the query to ToResults, which sorts by display name and
 * projects each tour into a SearchResult. Nothing runs until the caller enumerates the result, so
 * that has to happen while the context is still open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flow.WebPortal.Entities;

namespace Flow.WebPortal.Core
{
	public static class SearchData
	{
		/// <summary>
		/// Tours whose title, code or summary holds the text, regardless of case.
		/// </summary>
		public static IEnumerable<SearchResult> PerformBasicSearch(string text)
		{
			// A null text throws here. Lower-casing both sides lets the translated SQL match
			// regardless of case.
			var lower = text.ToLower();
			return ToResults(Database.Tours.Where(t => t.DisplayName.ToLower().Contains(lower) || t.Code.ToLower().Contains(lower) || t.Summary.ToLower().Contains(lower)));
		}

		public static IEnumerable<SearchResult> PerformSearchAll()
		{
			return ToResults(Database.Tours);
		}

		/// <summary>
		/// Each filter applies only when it is given.
		/// </summary>
		public static IEnumerable<SearchResult> PerformAdvancedSearch(Guid? departure, Guid? duration, Guid? destination)
		{
			IQueryable<Tour> tours = Database.Tours;
			if (departure.HasValue)
				tours = tours.Where(t => t.TourInfo.DepartureLocationID == departure.Value);
			if (duration.HasValue)
				tours = tours.Where(t => t.TourInfo.DurationID == duration.Value);
			if (destination.HasValue)
				tours = tours.Where(t => t.Locations.Any(l => l.ID == destination.Value));
			return ToResults(tours);
		}

		private static IEnumerable<SearchResult> ToResults(IQueryable<Tour> tours)
		{
			return tours
				.OrderBy(t => t.DisplayName)
				.Select(t => new SearchResult { ID = t.ID, Code = t.Code, DisplayName = t.DisplayName, Summary = t.Summary, Price = t.TourInfo.Price, DurationText = t.TourInfo.DurationText });
		}
	}
}
