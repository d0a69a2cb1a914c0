using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using Flow.WebPortal.Core;

namespace Flow.WebPortal.Entities
{
	public class CmsSnippet
	{
		public CmsSnippet() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public string KeyName { get; set; }
		public string Body { get; set; }
		public DateTime TimeModified { get; set; }
	}

	public class CmsSection
	{
		public CmsSection() { ID = Guid.NewGuid(); CmsPages = new List<CmsPage>(); }
		public Guid ID { get; set; }
		public string InternalName { get; set; }
		public virtual ICollection<CmsPage> CmsPages { get; set; }
	}

	public class CmsPage : IImageGallery
	{
		public CmsPage() { ID = Guid.NewGuid(); Images = new List<Image>(); FileUploads = new List<FileUpload>(); }
		public Guid ID { get; set; }
		public string UrlName { get; set; }
		private string title;

		/// <summary>
		/// Pages are reached by their UrlName, so a page that has none takes it from its title:
		/// "About Our Tours" gives "about-our-tours".
		/// </summary>
		public string Title
		{
			get { return title; }
			set
			{
				title = value;
				if (UrlName == null && value != null)
					UrlName = Regex.Replace(value.ToLowerInvariant(), "[^a-z0-9]+", "-").Trim('-');
			}
		}

		public string MetaTitle { get; set; }
		public string MetaDescription { get; set; }
		public string Summary { get; set; }
		public string Body1 { get; set; }
		public string PromoPane { get; set; }
		public bool IsSpecial { get; set; }
		public bool ShowFacebook { get; set; }
		public int SortOrder { get; set; }
		public Guid? CmsSectionID { get; set; }
		public DateTime TimeModified { get; set; }
		public virtual CmsSection CmsSection { get; set; }
		public virtual ICollection<Image> Images { get; set; }
		public virtual ICollection<FileUpload> FileUploads { get; set; }

		/// <summary>
		/// The hero image, if the page has one.
		/// </summary>
		public Guid? ImageID
		{
			get { return Images.Select(i => (Guid?)i.ID).FirstOrDefault(); }
		}

		/// <summary>
		/// The page's files; setting it deletes the uploads whose IDs are not given.
		/// </summary>
		public FileData[] FileData
		{
			get { return FileUploads.OrderBy(f => f.TimeUploaded).Select(f => new FileData(f.ID, f.Name)).ToArray(); }
			set
			{
				var kept = (value ?? new FileData[0]).Select(f => f.ID).ToArray();
				foreach (var file in FileUploads.Where(f => !kept.Contains(f.ID)).ToArray())
				{
					File.Delete(file.FileNameAndPath);
					Database.Store.Context.DeleteObject(file);
				}
			}
		}
	}

	public class FileUpload
	{
		public FileUpload() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public Guid? CmsPageID { get; set; }
		public string Name { get; set; }
		public string Extension { get; set; }
		public int ByteCount { get; set; }
		public DateTime TimeUploaded { get; set; }

		/// <summary>
		/// Where the upload is stored: its ID and extension under the UploadFolder setting.
		/// </summary>
		public string FileNameAndPath
		{
			get { return Path.Combine(HostingEnvironment.MapPath(ConfigurationManager.AppSettings["UploadFolder"]), ID.ToString("N") + Extension); }
		}
	}

	public struct FileData
	{
		public FileData(Guid id, string name = null)
		{
			ID = id;
			Name = name;
		}

		public Guid ID { get; private set; }
		public string Name { get; private set; }
	}
}
