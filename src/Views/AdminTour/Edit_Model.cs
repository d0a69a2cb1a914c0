/*
 * Defines view models for the tour-group admin edit screen: TourGroupEdit is filled from a
 * TourGroup entity for display and validated through its data annotations, and its Read method
 * then copies the edited values back onto an entity. TourList carries only a group ID.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Flow.WebPortal.Entities;
using GalleryData = ElbeVel.Web.Views.Shared.EditorTemplates.GalleryData;

namespace ElbeVel.Web.Views.AdminTour
{
    public class TourList
    {
        public Guid TourGroupId { get; set; }
    }

    public class TourGroupEdit
    {
        [StringLength(100)]
        [Required]
        public string GroupName { get; set; }
        [StringLength(100)]
        public string DescriptionTitle { get; set; }
        [UIHint("RichText")]
        [Required]
        public string Description { get; set; }
        [UIHint("MultiText")]
        [StringLength(500)]
        public string InternalNotes { get; set; }
        [UIHint("Gallery")]
        public GalleryData Gallery { get; set; }
        public TourGroupEdit()
        {
        }

        /// <summary>
        /// Loads a TourGroup; the entity's InternalName becomes GroupName, and Gallery wraps the
        /// entity's GalleryData.
        /// </summary>
        public TourGroupEdit(TourGroup data)
        {
            GroupName = data.InternalName;
            Description = data.Description;
            InternalNotes = data.InternalNotes;
            Gallery = new GalleryData(data.GalleryData);
            DescriptionTitle = data.DescriptionTitle;
        }

        /// <summary>
        /// Mirrors the loading constructor, writing each field back onto the given entity and
        /// converting Gallery with ToData.
        /// </summary>
        public void Read(TourGroup data)
        {
            data.InternalName = GroupName;
            data.Description = Description;
            data.InternalNotes = InternalNotes;
            data.DescriptionTitle = DescriptionTitle;
            data.GalleryData = Gallery.ToData();
        }
    }
}
