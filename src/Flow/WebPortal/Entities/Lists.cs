using System;
using System.Collections.Generic;
using System.Linq;

namespace Flow.WebPortal.Entities
{
	public class Duration
	{
		public Duration() { ID = Guid.NewGuid(); TourInfoes = new List<TourInfo>(); }
		public Guid ID { get; set; }
		public string Name { get; set; }
		public int SortOrder { get; set; }
		public virtual ICollection<TourInfo> TourInfoes { get; set; }
	}

	public class Location
	{
		public Location() { ID = Guid.NewGuid(); Tours = new List<Tour>(); TourInfoes = new List<TourInfo>(); }
		public Guid ID { get; set; }
		public string Name { get; set; }

		/// <summary>
		/// The tours that have this location as a destination.
		/// </summary>
		public virtual ICollection<Tour> Tours { get; set; }

		/// <summary>
		/// The tours that depart from this location.
		/// </summary>
		public virtual ICollection<TourInfo> TourInfoes { get; set; }
	}

	public class Category
	{
		public Category() { ID = Guid.NewGuid(); TourCategoryOrders = new List<TourCategoryOrder>(); }
		public Guid ID { get; set; }
		public string DisplayName { get; set; }
		public int SortOrder { get; set; }
		public virtual ICollection<TourCategoryOrder> TourCategoryOrders { get; set; }

		public IEnumerable<Tour> Tours
		{
			get { return TourCategoryOrders.Select(o => o.Tour); }
		}
	}

	/// <summary>
	/// Places a tour in a category, at SortOrder among the category's tours.
	/// </summary>
	public class TourCategoryOrder
	{
		public TourCategoryOrder() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public Guid TourID { get; set; }
		public Guid CategoryID { get; set; }
		public int SortOrder { get; set; }
		public virtual Tour Tour { get; set; }
		public virtual Category Category { get; set; }
	}
}
