/*
 * Edit model for a CmsSnippet. KeyName is copied from the entity for display but hidden from
 * scaffolding and has a private setter, so Read writes back only Body.
 */
using System.ComponentModel.DataAnnotations;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Views.AdminCms
{
    public class SnippetEdit
    {
        [ScaffoldColumn(false)]
        public string KeyName { get; private set; }

        [UIHint("RichText"), Required]
        public string Body { get; set; }

        public SnippetEdit()
        {
        }

        public SnippetEdit(CmsSnippet data)
        {
            KeyName = data.KeyName;
            Body = data.Body;
        }

        public void Read(CmsSnippet data)
        {
            data.Body = Body;
        }
    }
}
