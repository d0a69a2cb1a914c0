using System;
using System.Collections;
using System.Collections.Generic;
using System.Data.Objects;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Endev.Base;
using Endev.Data;
using Endev.Imaging;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using ElbeVel.Web.Extensions;
using ControllerBase = ElbeVel.Web.Extensions.ControllerBase;
using ElbeVel.Web.Extensions.UI;
using ElbeVel.Web.Views.Shared;


namespace ElbeVel.Web.Controllers
{
	public class AdminControllerBase : ControllerBase
	{
        public const string SaveCommand = "Save";
        public const string DeleteCommand = "Delete";
        public const string SaveAndAddAnotherCommand = "SaveAnother";

		/// <summary> Updates a table by replace existing data with the newly submitted data.  </summary>
		/// <param name="set">A table in the database.</param>
		/// <param name="newData">Sorted data to be applied to the table.</param>
		/// <param name="getID">A function to find out the ID of an existing row.</param>
		/// <param name="creator">A function to create a row from the new data and the new sort order.</param>
		/// <param name="updater">A function to update a row with the new data and sort order.</param>
		/// <param name="foreignSelectors">Selectors for subtables that need to be cleared.</param>
		protected bool UpdateList<TItem>(ObjectSet<TItem> set, NamedValue[] newData, Func<TItem, Guid> getID, Func<string, int, TItem> creator, Action<TItem, int, String> updater, params Func<TItem, IEnumerable>[] foreignSelectors) where TItem : class
		{
			// Delete table rows that are no longer in the sorted data.

			bool someFailed = false;

			// Materialised up front so deletions, updates and lookups all work on one snapshot of
			// the table.
			var oldData = set.ToArray();
			var newIDs = newData.Where(d => d.ID.HasValue).Select(d => d.ID.Value).ToArray();
			oldData
				.Where(d => !newIDs.Contains(getID(d)))
				.ForEach(d =>
					{
						// A row that still has child rows in any selector is kept, not deleted,
						// and the method reports true.
						foreach (var selector in foreignSelectors)
							if (selector(d).Cast<object>().Any())
							{
								someFailed = true;
								return;
							}

						set.DeleteObject(d);
					});

			// Update the rows that exist in the old data and the new data.

			var sortOrder = 0;

			foreach (var newDatum in newData)
			{
				if (newDatum.ID.HasValue)
				{
					// First throws if a submitted ID is not in the table.
					var existing = oldData.First(d => getID(d) == newDatum.ID.Value);
					updater(existing, sortOrder, newDatum.Name);
				}
				// Every entry, new or existing, advances the counter, so each row's order is its
				// position in the sorted data.
				sortOrder++;
			}

			// Add the rows to the database that don't exist yet.

			newData
				.Select((d, i) => new { Datum = d, SortOrder = i })
				.Where(d => !d.Datum.ID.HasValue)
				.Select(d => creator(d.Datum.Name, d.SortOrder))
				.ForEach(d => set.AddObject(d));

			// True means at least one removed entry was kept because it still had children.
			return someFailed;
		}

        protected void SaveDatabaseAndClearCache()
        {
            // The cache key is changed after saving, so content cached before the save is not served
            // after an edit.
            Database.Save();
            MvcApplication.SetCacheKey();
        }

        /// <summary>
        /// Saves an image to an ImageGallery.
        /// Call this code after Read(Data) on a RelatedImageEdit class.
        /// </summary>
        /// <param name="data">The object that implements ImageGallery.</param>
        /// <param name="caption">The caption of the new image.</param>
        /// <param name="imageSetKey">The static identifier in ImageService.ImageSets.</param>
        /// <param name="deleteFirst">True if the existing images in the gallery should be deleted. Make sure to have oldID set.</param>
        /// <param name="oldID">Set if deleteFirst is true.</param>
        protected void SaveImage(IImageGallery data, string caption, string imageSetKey, bool deleteFirst = false, Guid? oldID = null)
        {
            SaveImage(deleteFirst, oldID, imageSetKey, data, caption, Request.Files["image"]);
        }

        protected void SaveImage(bool deleteFirst, Guid? oldID, string imageSetKey, IImageGallery data, string caption, HttpPostedFileBase file)
        {
            // No image uploaded.
            if (Request.Files.Count <= 0 || file == null || file.ContentLength == 0)
                return;

            var newImage = new Image
                               {
                                   ImageKey = imageSetKey,
                                   TimeUploaded = DateTime.Now,
                                   SortOrder = data.Images.Count() + 1,
                                   Caption = caption ?? ""
                               };

            // Processing runs before the old image is removed and the new one joins the gallery, so
            // an unreadable upload throws and nothing is added or removed.
            using (var imageToProcess = System.Drawing.Image.FromStream(file.InputStream))
                ImageService.ProcessImage(imageSetKey, newImage.ID, imageToProcess);

            // Deletes stored image files for the old ID before the gallery's images of this set are
            // removed, so the replaced header image leaves no files behind.
            if (deleteFirst && oldID.HasValue)
            {
                // Clean up after the last image.
                ImageService.DeleteImage(imageSetKey, oldID);
                foreach (var old in data.Images.Where(i => i.ImageKey == imageSetKey).ToArray())
                    Database.Store.Context.DeleteObject(old);
            }

            data.Images.Add(newImage);

        }
    }
}
