/*
 * Form-side counterpart of the entity GalleryData. Captions and IDs travel as parallel arrays; the
 * constructor splits entities into them, and ToData rejoins them by index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Remoting.Messaging;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Views.Shared.EditorTemplates
{
    public class GalleryData
    {
        public GalleryData()
        {
        }

        public GalleryData(IEnumerable<Flow.WebPortal.Entities.GalleryData> data)
        {
            Captions = data.Select(d => d.Caption).ToArray();
            IDs = data.Select(d => d.ID).ToArray();
        }

        public Flow.WebPortal.Entities.GalleryData[] ToData()
        {
            var data = new List<Flow.WebPortal.Entities.GalleryData>();
            if (IDs != null)
            {
                for (int i = 0; i < IDs.Count(); i++)
                {
                    // Captions must have at least as many entries as IDs. For example, 3 IDs with
                    // 2 captions throws IndexOutOfRangeException at i = 2, and a null Captions
                    // array with IDs present throws NullReferenceException.
                    data.Add(new Flow.WebPortal.Entities.GalleryData(IDs[i], Captions[i]));
                }
            }

            return data.ToArray();
        }

        public string[] Captions { get; set; }
        public Guid[] IDs { get; set; }
        public string Caption { get; set; }
    }
}
