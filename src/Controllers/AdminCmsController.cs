/*
 * Admin screens for editing CMS snippets, pages and the page order inside each section. List
 * actions sort by a query-string key and render a view. Edit and create GETs load the entity and
 * fill ViewData with the title, nav selection and save button text. Valid POSTs copy the form onto
 * the tracked entity, set TimeModified, attach any uploaded image or file, then call
 * SaveDatabaseAndClearCache and redirect; invalid ones re-run the matching GET. Navigation order
 * goes to the view as serialized NamedValue pairs, and each pair's position comes back as the
 * page's SortOrder.
 */
using System;
using System.IO;
using System.Linq;
using System.Web.Mvc;
using Endev.Imaging;
using Endev.Web.Routing;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Flow.WebPortal.Queries;
using ElbeVel.Web.Extensions;
using ElbeVel.Web.Extensions.UI;
using ElbeVel.Web.Views.AdminCms;


namespace ElbeVel.Web.Controllers
{
	/// <summary>
	/// Every action here carries [Authorize]; SaveFileUpload is protected and only called by the
	/// page POSTs.
	/// </summary>
	public class AdminCmsController : AdminControllerBase
	{
		[Route("/cms-admin/snippets")]
		[Authorize]
		public ActionResult Snippets(string sortkey = "KeyName")
		{
			// The sort key comes from the query string; "-KeyName" sorts descending, and a
			// malformed key makes TranslateSortKey throw ArgumentException.
			var data = Database.CmsSnippets.OrderBy(TranslateSortKey(sortkey)).ToArray();

			SetTitle("Snippets");
			SetNavSelection("Snippets");
			return View(data);
		}

		[Route("/cms-admin/snippets/{id}")]
		[Authorize]
		public ActionResult SnippetEdit(Guid id)
		{
			var data = CmsSnippetQueries.ById(Database.CmsSnippets, id);

			SetNavSelection("Snippets");
            SetTitle("Edit Snippet '{0}'", data.KeyName);
            // "Save" has no placeholder, so string.Format drops the KeyName argument and the
            // button text stays "Save".
            SetSaveButton(SaveCommand, data.KeyName);
			return View(new SnippetEdit(data));
		}

        /// <summary>
        /// With request validation off, posted fields may contain HTML markup without the request
        /// being rejected.
        /// </summary>
        [Authorize]
        [ValidateInput(false)]
		[HttpPost]
		public ActionResult SnippetEdit(Guid id, SnippetEdit input)
		{
			if (ModelState.IsValid)
			{
				var data = CmsSnippetQueries.ById(Database.CmsSnippets, id);
				// Read copies the submitted values onto the tracked entity, and the save below
				// persists them.
				input.Read(data);
				data.TimeModified = DateTime.Now;

				SaveDatabaseAndClearCache();
				this.SetStatus(string.Format("Snippet '{0}' has been saved.", data.KeyName));
                return RedirectToAction("Snippets");
			}

			// Re-running the GET action keeps this controller's ModelState, so validation errors
			// still reach the form.
			return SnippetEdit(id);
		}


	    [Authorize]
	    [Route("/cms-admin/pages")]
	    public ActionResult Pages(string sortkey = "UrlName")
	    {
            var data = Database.CmsPages.OrderBy(TranslateSortKey(sortkey)).ToArray();

            SetNavSelection("Pages");
            SetTitle("Pages");
            return View(data);
	    }
		
		[Authorize]
		[Route("/cms-admin/pages/{id}")]
		public ActionResult PageEdit(Guid id)
		{
            var data = CmsPageQueries.ById(Database.CmsPages, id);
            if (!data.IsSpecial)
                ViewData["AllowDelete"] = true;
            ViewData["ImageID"] = data.ImageID;
		    // Special pages are previewed at their own path, e.g. UrlName "contact" gives
		    // "/contact"; other pages use the Cms controller's CmsPage action with the URL name as
		    // key.
		    ViewData["PreviewUrl"] = data.IsSpecial ? "/" + data.UrlName : Url.Action("CmsPage", "Cms", new { key = data.UrlName });

            SetNavSelection("Pages");
            SetTitle("Edit Page '{0}'", data.Title);
            SetSaveButton(SaveCommand, data.Title);
			return View(new PageEdit(data));
		}

        [Authorize]
        [HttpPost]
        [ValidateInput(false)]
		public ActionResult PageEdit(Guid id, PageEdit input)
		{
			if (ModelState.IsValid)
			{
                if (this.GetSubmittedCommand() == DeleteCommand)
                {
                    var data = CmsPageQueries.ById(Database.CmsPages, id);
                    // Stored hero image files are deleted for each image ID before the collection
                    // is cleared and the page removed.
                    foreach (var i in data.Images.Select(i => i.ID))
                        ImageService.DeleteImage("HeroImages", i);
                    data.Images.Clear();

                    Database.CmsPages.DeleteObject(data);
                    SaveDatabaseAndClearCache();
                    this.SetStatus(string.Format("Page '{0}' has been deleted.", data.Title));
                    return RedirectToAction("Pages");					
                }

                {
                    var data = CmsPageQueries.ById(Database.CmsPages, id);
                    input.Read(data);
                    data.TimeModified = DateTime.Now;
                    // Passing deleteFirst with the current ImageID replaces the hero image, but
                    // only when a new image was uploaded; otherwise SaveImage returns without
                    // change.
                    SaveImage(data, "", "HeroImages", true, data.ImageID);
                    SaveFileUpload(data);
                    SaveDatabaseAndClearCache();
                    this.SetStatus(string.Format("Page '{0}' has been saved.", data.Title));
                    // "SaveAnother" opens an empty create form; any other command returns to the
                    // edit screen.
                    return RedirectToAction(this.GetSubmittedCommand() == SaveAndAddAnotherCommand ? "PageCreate" : "PageEdit");					
                }
            }

			return PageEdit(id);
		}

        [Authorize]
        [Route("/cms-admin/pages/new")]
        public ActionResult PageCreate()
        {
            SetNavSelection("Pages");
            SetTitle("Create Page");
            SetSaveButton("Create");
			// The create form reuses the PageEdit view with an empty model.
			return View("PageEdit", new PageEdit());
		}

        [Authorize]
        [HttpPost]
        [ValidateInput(false)]
        public ActionResult PageCreate(PageEdit input)
        {
            if (ModelState.IsValid)
            {
                var data = new CmsPage();
                // The page is added to the set before Read so it is tracked when the save runs.
                Database.CmsPages.AddObject(data);

                input.Read(data);
                data.TimeModified = DateTime.Now;
                // A new page has no earlier image to replace, so nothing is deleted first.
                SaveImage(data, "", "HeroImages", false, null);
                SaveFileUpload(data);
                SaveDatabaseAndClearCache();
                this.SetStatus(string.Format("Page '{0}' has been saved.", data.Title));
                return RedirectToAction(this.GetSubmittedCommand() == SaveAndAddAnotherCommand ? "PageCreate" : "Pages");				
            }

            return PageCreate();
        }

        [Authorize]
        [Route("/cms-admin/navigation")]
		public ActionResult Navigation()
		{
			var data = Database.CmsSections.ToArray();

            SetTitle("Navigation");
            SetNavSelection("Navigation");
            return View(data);
		}

        [Authorize]
        [Route("/cms-admin/navigation/{id}")]
        public ActionResult NavigationEdit(Guid id)
        {
            var data = CmsSectionQueries.ById(Database.CmsSections, id);

            // AsEnumerable switches to in-memory evaluation before the NamedValue constructor is
            // called.
            var sortedData = data.CmsPages.OrderBy(d => d.SortOrder).AsEnumerable().Select(d => new NamedValue(d.ID, d.UrlName)).ToArray();

            SetTitle(string.Format("Navigation for {0} Section", data.InternalName));
            SetNavSelection("Navigation");
			ViewData["AllowSorting"] = true;
			ViewData["DisableEditing"] = true;
			ViewData["ExtraHelp"] = "The first page in the list will be the sections landing page.";
			return View("List", Serialize(sortedData));
        }

		[Authorize]
		[HttpPost]
		public ActionResult NavigationEdit(string values)
		{
			// List position becomes SortOrder: posting [B, A] sets B to 0 and A to 1, and the
			// first page becomes the section's landing page.
			var newData = Deserialize(values);
			for (var i = 0; i < newData.Length; i++)
				CmsPageQueries.ById(Database.CmsPages, newData[i].ID.Value).SortOrder = i;

            SaveDatabaseAndClearCache();
			this.SetStatus("The page ordering has been saved.");
			// Redirecting to the same URL reloads the navigation list with the saved order.
			return Redirect(Request.RawUrl);
		}

        /// <summary>
        /// Stores the form field "file" at the path FileNameAndPath gives, creating its directory
        /// if needed, and links the record to the page; it is persisted by the caller's later save.
        /// </summary>
        protected void SaveFileUpload(CmsPage data)
        {
            // No file uploaded.
            if (Request.Files.Count <= 0 || Request.Files["file"] == null || Request.Files["file"].ContentLength == 0)
                return;

            var file = Request.Files["file"];
            
            var newFile = new FileUpload
            {
                TimeUploaded = DateTime.Now,
                Name = Path.GetFileName(file.FileName),
                ByteCount = file.ContentLength,
                Extension = Path.GetExtension(file.FileName)
            };

            var directory = Path.GetDirectoryName(newFile.FileNameAndPath);
            if (!Directory.Exists(directory))
                Directory.CreateDirectory(directory);

            file.SaveAs(newFile.FileNameAndPath);
            data.FileUploads.Add(newFile);
        }
	}
}
