/*
 * View model for search results that also echoes the search form. Every constructor goes through
 * Setup, which stores the results and records either the free text or the departure, destination
 * and duration filters. The criteria that were not given are left null.
 */
using System;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Views.Search
{
    public class SearchResults
    {
        private void Setup(SearchResult[] result, string text, Guid? departureID, Guid? destinationID, Guid? durationID)
        {
            // Null results become an empty array, so views can enumerate DisplayedResults without
            // a null check.
            if (result != null)
            {
                DisplayedResults = result;
            }
            else
            {
                DisplayedResults = new SearchResult[]{};
            }
            
            SearchText = text;
            DepartureID = departureID;
            DestinationID = destinationID;
            DurationID = durationID;
        }
        
        public SearchResults(SearchResult[] result, Guid? departureID, Guid? destinationID, Guid? durationID)
        {
            Setup(result, null, departureID, destinationID, durationID);
        }

        public SearchResults(SearchResult[] result, string text)
        {
            Setup(result, text, null, null, null);
        }

        /// <summary>
        /// This overload clears every criterion, so only the results are set.
        /// </summary>
        public SearchResults(SearchResult[] result, bool all)
        {
            Setup(result, null, null, null, null);
        }
    
        public System.Collections.Generic.IEnumerable<Flow.WebPortal.Entities.SearchResult> DisplayedResults { get; set; }

        /// <summary>
        /// Required, so a posted form that carries only filters fails validation on SearchText.
        /// </summary>
        [System.ComponentModel.DataAnnotations.Required]
        public string SearchText { get; set; }

        [System.ComponentModel.DataAnnotations.UIHint("DepartureList")]
        public Guid? DepartureID { get; set; }

        [System.ComponentModel.DataAnnotations.UIHint("DestinationLocationSelectList")]
        public Guid? DestinationID { get; set; }

        [System.ComponentModel.DataAnnotations.UIHint("DurationList")]
        public Guid? DurationID { get; set; }
    }
}
