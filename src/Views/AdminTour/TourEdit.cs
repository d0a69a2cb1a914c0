/*
 * Defines the view model for the tour admin edit screen, split into nested section classes for
 * main details, additional information, search filters and the top-five text. The Tour constructor
 * copies values from the entity, its TourInfo and its TourMapInfo into those sections, and Read
 * copies edited values back onto an existing Tour. Data annotations drive validation and the
 * editor templates named by UIHint. The parameterless constructor creates the sections, and the
 * loading constructor chains to it so they exist before being filled.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Flow.WebPortal.Entities;
using GalleryData = ElbeVel.Web.Views.Shared.EditorTemplates.GalleryData;

namespace ElbeVel.Web.Views.AdminTour
{
    public class TourEdit
    {
        public MainInformationData MainInformation { get; set; }
        [UIHint("MapPointList")]
        public Guid[] MapPoints { get; set; }
        public AdditionalInformationData AdditionalInformation { get; set; }
        public SearchInformationData SearchInformation { get; set; }
        [ScaffoldColumn(false)]
        public string MapData { get; set; }
        [UIHint("Gallery")]
        public GalleryData Gallery { get; set; }
        public TopFiveInformationData TopFiveInformation { get; set; }
        public class MainInformationData
        {
            /// <summary>
            /// The pattern accepts one or more ASCII letters, digits or hyphens, so "city-tour-2"
            /// passes while "tour 2" or an empty string fails.
            /// </summary>
            [RegularExpression(@"^[-0-9a-zA-Z]+$", ErrorMessage = "Only alphanumeric characters are allowed")]
            [Required]
            [StringLength(20)]
            public string Code { get; set; }

            [Required]
            [StringLength(100)]
            public string Title { get; set; }

            [StringLength(4000)]
            [Required]
            [UIHint("RichText")]
            public string Summary { get; set; }

            [UIHint("RichText")]
            public string MoreAboutThisTour { get; set; }
        }

        public class AdditionalInformationData
        {
            [StringLength(100)]
            public string MetaTitle { get; set; }

            [UIHint("MultiText")]
            public string MetaDescription { get; set; }

            /// <summary>
            /// As a non-nullable decimal, Price is 0 on a newly constructed model rather than null.
            /// </summary>
            [Required]
            public decimal Price { get; set; }

            [UIHint("LongText")]
            [StringLength(100)]
            public string PricePromotion { get; set; }

            [StringLength(100)]
            public string DurationText { get; set; }
            [StringLength(100)]
            public string DepartureTime { get; set; }
            [StringLength(100)]
            public string FinishTime { get; set; }

            [StringLength(50)]
            [UIHint("LongText")]
            public string FareInclusion { get; set; }

            [StringLength(20)]
            public string BookItCode { get; set; }

            [UIHint("RichText")]
            public string OtherInfo { get; set; }

        }
        public class SearchInformationData
        {
            [UIHint("DurationList")]
            public Guid Duration { get; set; }
            [UIHint("DepartureList")]
            public Guid DepartureLocation { get; set; }
            [UIHint("CategoryList")]
            public Guid[] Categories { get; set; }
            [UIHint("DestinationLocationList")]
            public Guid[] DestinationLocations { get; set; }
            [UIHint("RelatedToursList")]
            public Guid[] RelatedTours { get; set; }
        }
        public class TopFiveInformationData
        {
            [UIHint("MultiText")]
            public string TopFiveBody { get; set; }
        }

        /// <summary>
        /// Creates every section object and an empty gallery so nested properties can be assigned
        /// without null checks; MapPoints and MapData stay null.
        /// </summary>
        public TourEdit()
        {
            MainInformation = new MainInformationData();
            AdditionalInformation = new AdditionalInformationData();
            SearchInformation = new SearchInformationData();
            Gallery = new GalleryData();
            TopFiveInformation = new TopFiveInformationData();
        }

        /// <summary>
        /// Expects data.TourInfo and data.TourMapInfo to be non-null, since both are dereferenced
        /// below.
        /// </summary>
        public TourEdit(Tour data)
            : this()
        {
            MainInformation.Code = data.Code;
            MainInformation.Title = data.DisplayName;
            MainInformation.Summary = data.Summary;
            MainInformation.MoreAboutThisTour = data.Description;
            // The array reference is taken as-is, not copied.
            MapPoints = data.MapPointIDs;
            

            AdditionalInformation.MetaTitle = data.TourInfo.MetaTitle;
            AdditionalInformation.MetaDescription = data.TourInfo.MetaDescription;
            AdditionalInformation.Price = data.TourInfo.Price;
            AdditionalInformation.PricePromotion = data.TourInfo.PricePromotion;
            AdditionalInformation.DurationText = data.TourInfo.DurationText;
            AdditionalInformation.DepartureTime = data.TourInfo.DepartureTime;
            AdditionalInformation.FinishTime = data.TourInfo.FinishTime;
            AdditionalInformation.FareInclusion = data.TourInfo.FareInclusion;
            // OtherInfo maps to TourInfo.Description, whereas MoreAboutThisTour above maps to the
            // Tour's own Description.
            AdditionalInformation.OtherInfo = data.TourInfo.Description;
            AdditionalInformation.BookItCode = data.BookItCode;

            // MapData is only loaded here; Read does not write it back to the entity.
            MapData = data.TourMapInfo.RouteData;

            SearchInformation.Duration = data.TourInfo.DurationID;
            SearchInformation.DepartureLocation = data.TourInfo.DepartureLocationID;
            SearchInformation.DestinationLocations = data.LocationIDs;
            SearchInformation.Categories = data.CategoryIDs;
            SearchInformation.RelatedTours = data.RealtedTourIDs;

            // Replaces the empty gallery set by this() with one built from the entity's gallery
            // data.
            Gallery = new GalleryData(data.GalleryData);

            TopFiveInformation.TopFiveBody = data.TopFiveBody;
        }

        /// <summary>
        /// Writes the edited values onto an existing Tour whose TourInfo must already be non-null;
        /// the ID arrays for locations, categories and related tours are assigned as given,
        /// including null.
        /// </summary>
        public void Read(Tour data)
        {
            data.Code = MainInformation.Code;
            data.DisplayName = MainInformation.Title;
            data.Summary = MainInformation.Summary;
            // A description that is exactly Environment.NewLine (for example "\r\n" on Windows) is
            // stored as null; anything else, including an empty string, is kept.
            data.Description = MainInformation.MoreAboutThisTour==Environment.NewLine? null : MainInformation.MoreAboutThisTour;
            // A null selection is stored as an empty array, so the entity's MapPointIDs is never
            // null after Read.
            data.MapPointIDs = MapPoints ?? new Guid[] { };

            data.TourInfo.MetaTitle = AdditionalInformation.MetaTitle;
            data.TourInfo.MetaDescription = AdditionalInformation.MetaDescription;
            data.TourInfo.Price = AdditionalInformation.Price;
            data.TourInfo.PricePromotion = AdditionalInformation.PricePromotion;
            data.TourInfo.DurationText = AdditionalInformation.DurationText;
            data.TourInfo.DepartureTime = AdditionalInformation.DepartureTime;
            data.TourInfo.FinishTime = AdditionalInformation.FinishTime;
            data.TourInfo.FareInclusion = AdditionalInformation.FareInclusion;
            // A null OtherInfo becomes an empty string, unlike the description above, which
            // becomes null.
            data.TourInfo.Description = AdditionalInformation.OtherInfo??"";
            data.BookItCode = AdditionalInformation.BookItCode;

            data.TourInfo.DurationID = SearchInformation.Duration;
            data.TourInfo.DepartureLocationID = SearchInformation.DepartureLocation;
            data.LocationIDs = SearchInformation.DestinationLocations;
            data.CategoryIDs = SearchInformation.Categories;
            data.RealtedTourIDs = SearchInformation.RelatedTours;


            data.GalleryData = Gallery.ToData();
            data.TopFiveBody = TopFiveInformation.TopFiveBody;
        }
    }
}
