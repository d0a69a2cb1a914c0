/*
 * Tour entities and their links, with helpers that turn the ID arrays from edit forms into
 * navigation collections and back. The setters of MapPointIDs, LocationIDs, RealtedTourIDs and
 * CategoryIDs look up and delete rows through the current Database context. They therefore need an
 * open request context, and their changes reach the store only on Database.Save. Deletion cascades
 * by hand: TourGroup.Delete calls Tour.Delete for each tour, which removes the tour's images,
 * links, the rows pointing at it and its detail rows.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flow.WebPortal.Core;
using Flow.WebPortal.Queries;

namespace Flow.WebPortal.Entities
{
	public class TourGroup : IImageGallery
	{
		public TourGroup() { ID = Guid.NewGuid(); Tours = new List<Tour>(); MapPoints = new List<MapPoint>(); Images = new List<Image>(); }
		public Guid ID { get; set; }
		public string InternalName { get; set; }
		public string DescriptionTitle { get; set; }
		public string Description { get; set; }
		public string InternalNotes { get; set; }
		public virtual ICollection<Tour> Tours { get; set; }
		public virtual ICollection<MapPoint> MapPoints { get; set; }
		public virtual ICollection<Image> Images { get; set; }

		/// <summary>
		/// Reading and writing go through Gallery, which touches only images of the TourImages set.
		/// </summary>
		public GalleryData[] GalleryData
		{
			get { return Gallery.Read(this); }
			set { Gallery.Write(this, value); }
		}

		/// <summary>
		/// Deletes the group's tours, map points and images; the caller deletes the group itself.
		/// </summary>
		public void Delete()
		{
			// ToArray copies each collection first, because deleting removes items from the
			// collection being looped over.
			foreach (var tour in Tours.ToArray())
				tour.Delete();
			foreach (var point in MapPoints.ToArray())
				Database.Store.Context.DeleteObject(point);
			foreach (var image in Images.ToArray())
				Gallery.Delete(image);
		}
	}

	public class Tour : IImageGallery
	{
		public Tour()
		{
			ID = Guid.NewGuid();
			Locations = new List<Location>();
			RelatedTours = new List<Tour>();
			TourCategoryOrders = new List<TourCategoryOrder>();
			TourMapPoints = new List<TourMapPoint>();
			Images = new List<Image>();
		}

		public Guid ID { get; set; }
		public Guid TourGroupID { get; set; }
		public string Code { get; set; }
		public string DisplayName { get; set; }
		public string Summary { get; set; }
		public string Description { get; set; }
		public string BookItCode { get; set; }
		public string TopFiveBody { get; set; }
		public int SortOrder { get; set; }
		public DateTime TimeModified { get; set; }
		/// <summary>
		/// TourInfo and TourMapInfo are separate rows referenced by these keys, and they are
		/// deleted along with the tour.
		/// </summary>
		public Guid TourInfoID { get; set; }
		public Guid TourMapInfoID { get; set; }
		public virtual TourGroup TourGroup { get; set; }
		public virtual TourInfo TourInfo { get; set; }
		public virtual TourMapInfo TourMapInfo { get; set; }

		/// <summary>
		/// The tour's destinations.
		/// </summary>
		public virtual ICollection<Location> Locations { get; set; }
		public virtual ICollection<Tour> RelatedTours { get; set; }
		public virtual ICollection<TourCategoryOrder> TourCategoryOrders { get; set; }
		public virtual ICollection<TourMapPoint> TourMapPoints { get; set; }
		public virtual ICollection<Image> Images { get; set; }

		/// <summary>
		/// The tour's map points in route order.
		/// </summary>
		public IEnumerable<MapPoint> MapPoints
		{
			// Route order comes from the link's SortOrder, not from the point's own SortOrder
			// within the group.
			get { return TourMapPoints.OrderBy(p => p.SortOrder).Select(p => p.MapPoint); }
		}

		public Guid[] MapPointIDs
		{
			get { return MapPoints.Select(p => p.ID).ToArray(); }
			set
			{
				// Every existing link is deleted and new ones are built, so setting the same IDs
				// again still replaces all the rows. The array index becomes SortOrder, counting
				// from 0.
				foreach (var link in TourMapPoints.ToArray())
					Database.Store.Context.DeleteObject(link);
				// Needs a non-null array. An ID that matches no point gives a link whose MapPoint
				// is null.
				for (var i = 0; i < value.Length; i++)
					TourMapPoints.Add(new TourMapPoint { MapPoint = Database.MapPoints.ById(value[i]), SortOrder = i });
			}
		}

		public Guid[] LocationIDs
		{
			get { return Locations.Select(l => l.ID).ToArray(); }
			set { Replace(Locations, value, Database.Locations); }
		}

		public Guid[] RealtedTourIDs
		{
			get { return RelatedTours.Select(t => t.ID).ToArray(); }
			set { Replace(RelatedTours, value, Database.Tours); }
		}

		private static void Replace<T>(ICollection<T> items, Guid[] ids, IQueryable<T> set) where T : class
		{
			// Clear removes only the links, not the locations or tours themselves. A null ids
			// array leaves the collection empty, and each ID adds whatever ById returns, which is
			// null when nothing matches.
			items.Clear();
			foreach (var id in ids ?? new Guid[0])
				items.Add(set.ById(id));
		}

		/// <summary>
		/// The tour's categories; a category that is added places the tour last in it.
		/// </summary>
		public Guid[] CategoryIDs
		{
			get { return TourCategoryOrders.Select(o => o.CategoryID).ToArray(); }
			set
			{
				var ids = value ?? new Guid[0];
				// Links to categories that are no longer listed are deleted, and the links kept
				// keep their SortOrder.
				foreach (var order in TourCategoryOrders.Where(o => !ids.Contains(o.CategoryID)).ToArray())
					Database.Store.Context.DeleteObject(order);
				// ToArray fixes the list of new IDs before TourCategoryOrders grows inside the
				// loop.
				foreach (var id in ids.Where(id => !TourCategoryOrders.Any(o => o.CategoryID == id)).ToArray())
				{
					var category = Database.Categories.ById(id);
					// The tour goes after the category's highest SortOrder. Orders 0, 1 and 4 give
					// 5, and an empty category gives 0.
					var last = category.TourCategoryOrders.Select(o => o.SortOrder).DefaultIfEmpty(-1).Max();
					TourCategoryOrders.Add(new TourCategoryOrder { CategoryID = id, Category = category, SortOrder = last + 1 });
				}
			}
		}

		public GalleryData[] GalleryData
		{
			get { return Gallery.Read(this); }
			set { Gallery.Write(this, value); }
		}

		public Guid? TopFiveImageID
		{
			// Returns the first image of the TopFiveImages set, or null when the tour has none.
			get { return Images.Where(i => i.ImageKey == "TopFiveImages").Select(i => (Guid?)i.ID).FirstOrDefault(); }
		}

		/// <summary>
		/// Deletes the tour with its details, links and images from the context.
		/// </summary>
		public void Delete()
		{
			var context = Database.Store.Context;
			// Images are handled first, since Gallery.Delete also removes their files.
			foreach (var image in Images.ToArray())
				Gallery.Delete(image);
			foreach (var order in TourCategoryOrders.ToArray())
				context.DeleteObject(order);
			foreach (var link in TourMapPoints.ToArray())
				context.DeleteObject(link);
			// Clearing the many-to-many collections removes only their link rows.
			Locations.Clear();
			RelatedTours.Clear();
			// SQLite's foreign keys are off (the provider ignores "Foreign Keys=True"), so links from other rows go here.
			var id = ID;
			// Both lookups query the store, so they also find rows that are not loaded into this
			// context.
			foreach (var other in Database.Tours.Where(t => t.RelatedTours.Any(r => r.ID == id)).ToArray())
				other.RelatedTours.Remove(this);
			foreach (var item in Database.BasketItems.Where(b => b.TourID == id).ToArray())
				context.DeleteObject(item);
			// The detail rows and the tour itself go last, after every row pointing at the tour
			// has been handled.
			context.DeleteObject(TourInfo);
			context.DeleteObject(TourMapInfo);
			context.DeleteObject(this);
		}
	}

	public class TourInfo
	{
		public TourInfo() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public string MetaTitle { get; set; }
		public string MetaDescription { get; set; }
		public decimal Price { get; set; }
		public string PricePromotion { get; set; }
		public string DurationText { get; set; }
		public string DepartureTime { get; set; }
		public string FinishTime { get; set; }
		public string FareInclusion { get; set; }
		public string Description { get; set; }
		public Guid DurationID { get; set; }
		public Guid DepartureLocationID { get; set; }
		public virtual Duration Duration { get; set; }
		public virtual Location DepartureLocation { get; set; }
	}

	public class TourMapInfo
	{
		public TourMapInfo() { ID = Guid.NewGuid(); Tours = new List<Tour>(); }
		public Guid ID { get; set; }
		public string RouteData { get; set; }
		public virtual ICollection<Tour> Tours { get; set; }

		/// <summary>
		/// The map points of the tour this map belongs to, in route order.
		/// </summary>
		public IEnumerable<MapPoint> MapPoints
		{
			// Collects the map points of every tour that shares this map info, each tour's points
			// in its own route order.
			get { return Tours.SelectMany(t => t.MapPoints); }
		}
	}

	public class MapPoint
	{
		public MapPoint() { ID = Guid.NewGuid(); TourMapPoints = new List<TourMapPoint>(); }
		public Guid ID { get; set; }
		public Guid TourGroupID { get; set; }
		public string DisplayName { get; set; }
		public string InternalName { get; set; }
		public bool IsHighlight { get; set; }
		public bool SkipRouting { get; set; }
		public string Description { get; set; }
		public int SortOrder { get; set; }
		public double Latitude { get; set; }
		public double Longitude { get; set; }
		public int? DayNumber { get; set; }
		public virtual TourGroup TourGroup { get; set; }
		public virtual ICollection<TourMapPoint> TourMapPoints { get; set; }

		/// <summary>
		/// The tours the point was on before it was deleted.
		/// </summary>
		public Guid[] OldTourIDs { get; set; }

		/// <summary>
		/// The display name, followed by the internal name in brackets when there is one.
		/// </summary>
		public string GetFullName()
		{
			// For example, DisplayName Bay with InternalName north gives "Bay (north)".
			return string.IsNullOrEmpty(InternalName) ? DisplayName : string.Format("{0} ({1})", DisplayName, InternalName);
		}

		/// <summary>
		/// Sets the order among the group's points; no order places the point last.
		/// </summary>
		public void SetSortOrder(int? order)
		{
			if (order.HasValue)
			{
				SortOrder = order.Value;
				return;
			}
			// Attaches a point just added to its group's collection, so TourGroup is set.
			Database.Store.Context.DetectChanges();
			// The point itself is left out, so setting the order twice does not push it further
			// along. Group orders 0 and 2 give 3, and an empty group gives 0.
			SortOrder = TourGroup.MapPoints.Where(p => p != this).Select(p => p.SortOrder).DefaultIfEmpty(-1).Max() + 1;
		}
	}

	public class TourMapPoint
	{
		public TourMapPoint() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public Guid TourID { get; set; }
		public Guid MapPointID { get; set; }
		/// <summary>
		/// Position of the point on this tour's route, taken from the array index in MapPointIDs.
		/// </summary>
		public int SortOrder { get; set; }
		public virtual Tour Tour { get; set; }
		public virtual MapPoint MapPoint { get; set; }
	}
}
