/*
 * Resizes an uploaded image into one JPEG per mode of a named set, and removes those files again.
 * ProcessImage and DeleteImage both build their paths through GetPath, so a file written for a
 * set, mode and ID is found again from the same three values. ImageFolder is read from app
 * settings on every call. A path starting with a tilde is mapped through the hosting environment.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Web.Hosting;

namespace Endev.Imaging
{
	/// <summary>Stores each uploaded image as one JPEG per mode of its set, under the ImageFolder setting.</summary>
	public static class ImageService
	{
		/// <summary>Set name to its modes; each mode is the box its JPEG is fitted into.</summary>
		public static readonly Dictionary<string, Dictionary<string, Size>> ImageSets = new Dictionary<string, Dictionary<string, Size>>
		{
			{ "TourImages", new Dictionary<string, Size> { { "Thumbnail", new Size(160, 120) }, { "Large", new Size(800, 600) } } },
			{ "HeroImages", new Dictionary<string, Size> { { "Hero", new Size(960, 320) } } },
			{ "TopFiveImages", new Dictionary<string, Size> { { "TopFive", new Size(300, 200) } } },
		};

		public static string ImageFolder
		{
			get
			{
				// Without the setting, images go to App_Data/Images under the site root.
				var folder = ConfigurationManager.AppSettings["ImageFolder"] ?? "~/App_Data/Images";
				return folder.StartsWith("~") ? HostingEnvironment.MapPath(folder) : folder;
			}
		}

		public static string GetPath(string imageSetKey, string mode, Guid id)
		{
			// Files are laid out as folder/set/mode/id.jpg.
			return Path.Combine(ImageFolder, imageSetKey, mode, id + ".jpg");
		}

		/// <summary>Saves the image scaled down (never up) to fit each mode's box, keeping its aspect ratio.</summary>
		public static void ProcessImage(string imageSetKey, Guid id, Image image)
		{
			// The JPEG encoder is looked up among the installed encoders, and First throws if
			// there is none.
			var codec = ImageCodecInfo.GetImageEncoders().First(c => c.FormatID == ImageFormat.Jpeg.Guid);
			// An unknown set key throws KeyNotFoundException here, while DeleteImage returns
			// quietly for one.
			foreach (var mode in ImageSets[imageSetKey])
			{
				// The scale is the smaller of the two box-to-image ratios, capped at 1. A
				// 1600x1200 image put into 160x120 gets 0.1 and comes out 160x120, while a 100x50
				// image stays 100x50.
				var scale = Math.Min(1.0, Math.Min((double)mode.Value.Width / image.Width, (double)mode.Value.Height / image.Height));
				// Max(1, ...) keeps a very thin image from rounding to zero pixels.
				var width = Math.Max(1, (int)Math.Round(image.Width * scale));
				var height = Math.Max(1, (int)Math.Round(image.Height * scale));
				var path = GetPath(imageSetKey, mode.Key, id);
				Directory.CreateDirectory(Path.GetDirectoryName(path));
				using (var bitmap = new Bitmap(width, height))
				using (var parameters = new EncoderParameters(1))
				{
					using (var graphics = Graphics.FromImage(bitmap))
					{
						graphics.InterpolationMode = InterpolationMode.HighQualityBicubic;
						// The white fill shows behind transparent areas, since JPEG has no alpha
						// channel.
						graphics.Clear(Color.White);
						graphics.DrawImage(image, 0, 0, width, height);
					}
					parameters.Param[0] = new EncoderParameter(Encoder.Quality, 90L);
					bitmap.Save(path, codec, parameters);
				}
			}
		}

		public static void DeleteImage(string imageSetKey, Guid? id)
		{
			Dictionary<string, Size> modes;
			// A null ID or an unknown set returns without doing anything. Only files that exist
			// are deleted, so a second call for the same image finds nothing to remove.
			if (!id.HasValue || !ImageSets.TryGetValue(imageSetKey, out modes))
				return;
			foreach (var path in modes.Keys.Select(m => GetPath(imageSetKey, m, id.Value)).Where(File.Exists))
				File.Delete(path);
		}
	}
}
