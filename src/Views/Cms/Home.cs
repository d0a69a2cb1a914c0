/*
 * View model for the home page. Explore groups tour summaries under string keys, TopFive is a
 * query over tours, and TourSummary fills only Title and ID from a Tour.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Views.Cms
{
    public class Home
    {
        public ILookup<string, IEnumerable<TourSummary>> Explore { get; set; }

        /// <summary>
        /// As an IQueryable, this query runs only when the view enumerates it.
        /// </summary>
        public IQueryable<Tour> TopFive { get; set; }
        public Tour FeaturedTour { get; set; }
    }

    public class TourSummary
    {
        public TourSummary(Tour tour)
        {
            Title = tour.DisplayName;
            ID = tour.ID;
        }

        public TourSummary()
        {
        }

        public string Title { get; set; }
        public Guid ID { get; set; }
        public Guid? TopFiveImageID { get; set; }
        public string Code { get; set; }
        public string DisplayName { get; set; }
    }
}
