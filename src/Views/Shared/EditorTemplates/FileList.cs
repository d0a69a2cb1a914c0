/*
 * Carries a file list through an editor form as parallel arrays of names and IDs. The constructor
 * splits FileData entries into the two arrays. ToData rebuilds FileData from the IDs alone, so
 * posted names are not used.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Views.Shared.EditorTemplates
{
    public class FileList
    {
        public FileList()
        {
        }

        public FileList(IEnumerable<FileData> data)
        {
            Names = data.Select(d => d.Name).ToArray();
            IDs = data.Select(d => d.ID).ToArray();
        }

        public FileData[] ToData()
        {
            var data = new List<FileData>();
            // Null IDs, as when the form posts no files, give an empty array.
            if (IDs != null)
            {
                for (int i = 0; i < IDs.Count(); i++)
                {
                    data.Add(new FileData(IDs[i]));
                }
            }
            return data.ToArray();
        }

        public string[] Names { get; set; }

        public Guid[] IDs { get; set; }
    }
}
