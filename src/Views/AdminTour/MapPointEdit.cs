/*
 * Edit model for a tour MapPoint. The constructor copies the entity into form properties and Read
 * writes them back. DisplayName maps to Name, Description to Information, and SortOrder to
 * AccordionOrder.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;
using System.Web;
using System.Web.Mvc;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Views.AdminTour
{
    public class MapPointEdit
    {
        [Required, StringLength(100)]
        public string Name { get; set; }

        [StringLength(100)]
        public string InternalName { get; set; }

        /// <summary>
        /// The bool is edited with the MapPointType template and labelled "Type" instead of a
        /// checkbox.
        /// </summary>
        [UIHint("MapPointType"), DisplayName("Type")]
        public bool IsHighlight { get; set; }

        [DisplayName("No routing (expert)")]
        public bool SkipRouting { get; set; }

        [UIHint("RichText")]
        public string Information { get; set; }

        public int? DayNumber { get; set; }

        /// <summary>
        /// Sort order and coordinates are posted back from hidden fields rather than shown, so Read
        /// stores whatever those fields carry.
        /// </summary>
        [HiddenInput(DisplayValue = false)]
        public int? AccordionOrder { get; set; }

        [HiddenInput(DisplayValue = false)]
        public double Latitude { get; set; }

        [HiddenInput(DisplayValue = false)]
        public double Longitude { get; set; }

        public MapPointEdit()
        {
        }

        public MapPointEdit(MapPoint data)
        {
            Name = data.DisplayName;
            InternalName = data.InternalName;
            IsHighlight = data.IsHighlight;
            SkipRouting = data.SkipRouting;
            Information = data.Description;
            AccordionOrder = data.SortOrder;
            Latitude = data.Latitude;
            Longitude = data.Longitude;
            DayNumber = data.DayNumber;
        }

        public void Read(MapPoint data)
        {
            data.DisplayName = Name;
            data.InternalName = InternalName;
            data.IsHighlight = IsHighlight;
            data.SkipRouting = SkipRouting;
            data.Description = Information;
            // Sort order goes through SetSortOrder rather than direct assignment, and a null
            // AccordionOrder is passed to it as is.
            data.SetSortOrder(AccordionOrder);
            data.Latitude = Latitude;
            data.Longitude = Longitude;
            data.DayNumber = DayNumber;
        }
    }
}
