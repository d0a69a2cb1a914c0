/*
 * Tour and tour-group galleries are the images whose ImageKey is the TourImages set. Read returns
 * them sorted for editing, and Write takes the edited list back. Images missing from that list are
 * removed from disk and from the context, and the rest take their captions and positions from it.
 * Delete pairs removing the files with DeleteObject, so nothing leaves the database until
 * Database.Save.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Endev.Imaging;
using Flow.WebPortal.Core;

namespace Flow.WebPortal.Entities
{
	public interface IImageGallery
	{
		ICollection<Image> Images { get; }
	}

	public class Image
	{
		public Image() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public string ImageKey { get; set; }
		public string Caption { get; set; }
		public int SortOrder { get; set; }
		public DateTime TimeUploaded { get; set; }
		public Guid? CmsPageID { get; set; }
		public Guid? TourGroupID { get; set; }
		public Guid? TourID { get; set; }
	}

	public struct GalleryData
	{
		public GalleryData(Guid id, string caption)
		{
			ID = id;
			Caption = caption;
		}

		public Guid ID { get; private set; }
		public string Caption { get; private set; }
	}

	internal static class Gallery
	{
		public const string ImageSet = "TourImages";

		public static GalleryData[] Read(IImageGallery gallery)
		{
			return gallery.Images.Where(i => i.ImageKey == ImageSet).OrderBy(i => i.SortOrder).Select(i => new GalleryData(i.ID, i.Caption)).ToArray();
		}

		/// <summary>
		/// Orders and captions the gallery's images as given, and deletes those not given.
		/// </summary>
		public static void Write(IImageGallery gallery, GalleryData[] data)
		{
			var images = gallery.Images.Where(i => i.ImageKey == ImageSet).ToArray();
			foreach (var image in images.Where(i => !data.Any(d => d.ID == i.ID)))
				Delete(image);
			for (var i = 0; i < data.Length; i++)
			{
				var image = images.FirstOrDefault(m => m.ID == data[i].ID);
				// Entries are matched by ID, so an ID in data that is not in the gallery is
				// skipped and never adds an image.
				if (image == null)
					continue;
				image.Caption = data[i].Caption ?? "";
				// Positions start at 1 in the order given, so three images get 1, 2 and 3.
				image.SortOrder = i + 1;
			}
		}

		public static void Delete(Image image)
		{
			ImageService.DeleteImage(image.ImageKey, image.ID);
			Database.Store.Context.DeleteObject(image);
		}
	}
}
