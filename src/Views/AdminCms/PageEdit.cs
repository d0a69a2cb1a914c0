/*
 * Edit model for a CmsPage. The constructor copies the entity into annotated form properties, and
 * Read writes them back onto an entity. Body maps to Body1, Section to CmsSectionID, and the
 * attached files pass through FileList.
 */
using System;
using System.ComponentModel.DataAnnotations;
using Flow.WebPortal.Entities;
using ElbeVel.Web.Views.Shared.EditorTemplates;

namespace ElbeVel.Web.Views.AdminCms
{
    public class PageEdit
    {
        [Required, StringLength(100)]
        public string Title { get; set; }

        [StringLength(100)]
        public string MetaTitle { get; set; }

        [UIHint("CmsSection")]
        public Guid? Section { get; set; }

        [UIHint("MultiText")]
        public string MetaDescription { get; set; }

        /// <summary>
        /// Shown as a multi-line field and capped at 200 characters.
        /// </summary>
        [UIHint("MultiText"), StringLength(200)]
        public string Summary { get; set; }

        [UIHint("RichText")]
        public string Body { get; set; }

        [UIHint("RichText")]
        public string PromoPane { get; set; }

        [UIHint("FileList")]
        public FileList Files { get; set; }

        public PageEdit()
        {
        }

        public PageEdit(CmsPage data)
        {
            Title = data.Title;
            MetaTitle = data.MetaTitle;
            Section = data.CmsSectionID;
            Body = data.Body1;
            PromoPane = data.PromoPane;
            MetaDescription = data.MetaDescription;
            // FileList's constructor enumerates FileData with Select, so a null FileData throws
            // here.
            Files = new FileList(data.FileData);
            Summary = data.Summary;
        }

        public void Read(CmsPage data)
        {
            data.Title = Title;
            data.MetaTitle = MetaTitle;
            data.CmsSectionID = Section;
            data.Body1 = Body;
            data.PromoPane = PromoPane;
            data.MetaDescription = MetaDescription;
            // A form that posts no file list stores null. A FileList whose IDs are null stores an
            // empty array.
            data.FileData = Files == null ? null : Files.ToData();
            data.Summary = Summary;
        }
    }
}
