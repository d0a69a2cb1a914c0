/*
 * Admin pages for tour groups and the tours and map points that belong to each group. GET actions
 * load the group by its id, fill ViewData with the title, the sub-navigation entry and the lookup
 * lists, and then render a view. POST actions check the submitted command: delete, save, or save
 * and add another. They copy the posted form into the entity with input.Read, store any images,
 * call SaveDatabaseAndClearCache, set a status message and then redirect. When validation fails,
 * the matching GET action runs again to redisplay the form. The group list and the group create
 * page are gated by IsMissingData, so durations, locations and categories must exist first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Endev.Web.Routing;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Flow.WebPortal.Queries;
using ElbeVel.Web.Extensions;
using ElbeVel.Web.Extensions.UI;
using ElbeVel.Web.Views.AdminTour;

namespace ElbeVel.Web.Controllers
{
	public class AdminTourController : AdminControllerBase
	{
		/// <summary>
		/// Marks the "Tour Groups" navigation entry for every action in this controller, then lets
		/// the base class run its own pre-action work.
		/// </summary>
		protected override void OnActionExecuting(ActionExecutingContext filterContext)
		{
			SetNavSelection("Tour Groups");
			base.OnActionExecuting(filterContext);
		}

		[Route("/tour-admin"), Authorize]
		public ActionResult TourGroups(string sortkey = "InternalName", int pagenum = 0)
		{
			// Tour groups need durations, locations and categories, so if any of those tables is
			// empty a warning page is shown instead of the list.
			if (IsMissingData())
			{
				return MissingData();
			}

			// The sort key from the query string is mapped by TranslateSortKey before ordering,
			// and each page holds 20 groups.
			PagedResult<TourGroup> result = Database.TourGroups
				.OrderBy(TranslateSortKey(sortkey))
				.ToPagedResult(pagenum, 20);
			SetSubNavSelected("List");
			SetTitle("Tour Groups");
			return View(result);
		}

		/// <summary>
		/// Adds one message and link pair for each empty lookup table, so the list holds zero to
		/// three entries. Each link points at the AdminList action where that data is created.
		/// </summary>
		private ActionResult MissingData()
		{
			var missing = new List<Tuple<string, string>>();
			if (Database.Durations.Count() == 0) { missing.Add(Tuple.Create("You have not yet created any durations.", Url.Action("Durations", "AdminList"))); }
			if (Database.Locations.Count() == 0) { missing.Add(Tuple.Create("You have not yet created any locations.", Url.Action("Locations", "AdminList"))); }
			if (Database.Categories.Count() == 0) { missing.Add(Tuple.Create("You have not yet created any categories.", Url.Action("Categories", "AdminList"))); }
			SetSubNavSelected("Warnings");
			SetTitle("Warnings");
			return View("MissingData", missing);
		}

		/// <summary>
		/// Makes the same three checks as MissingData but stops at the first empty table; the two
		/// methods must stay in step.
		/// </summary>
		private bool IsMissingData()
		{
			if (Database.Durations.Count() == 0) { return true; }
			if (Database.Locations.Count() == 0) { return true; }
			if (Database.Categories.Count() == 0) { return true; }
			return false;
		}

		[Route("/tour-admin/{id}/group"), Authorize]
		public ActionResult TourGroupEdit(Guid id)
		{
			var data = Database.TourGroups.ById(id);
			ViewData["PageTourName"] = data.InternalName;
			// Only the edit page turns on AllowDelete; the create page reuses the same view
			// without setting it.
			ViewData["AllowDelete"] = true;
			SetSubNavSelected("Tour Group");
			SetTitle("Edit Tour Group '{0}'", data.InternalName);
			SetSaveButton(SaveCommand, data.InternalName);
			return View(new TourGroupEdit(data));
		}

		[Authorize, HttpPost, ValidateInput(false)]
		public ActionResult TourGroupEdit(Guid id, TourGroupEdit input)
		{
			// The delete command is checked before ModelState, so a group can be deleted even when
			// the posted form would fail validation.
			if (this.GetSubmittedCommand() == DeleteCommand)
			{
				// Delete
				var data = Database.TourGroups.ById(id);

				// The entity's own Delete runs first, and then the object is removed from the
				// context; both happen before the single save.
				data.Delete();
				
				Database.TourGroups.DeleteObject(data);
				SaveDatabaseAndClearCache();
				// InternalName is read from the object still held in memory after the delete has
				// been saved.
				this.SetStatus("Tour Group '{0}' has been deleted.", data.InternalName);
				return RedirectToAction("TourGroups");
			}
			else
			{
				if (ModelState.IsValid)
				{
					// Save
					var data = Database.TourGroups.ById(id);
					input.Read(data);

					// Images
					SaveImage(data, input.Gallery.Caption, "TourImages");

					SaveDatabaseAndClearCache();
					this.SetStatus("Tour Group '{0}' has been saved.", data.InternalName);

					if (this.GetSubmittedCommand() == SaveAndAddAnotherCommand)
					{
						return RedirectToAction("TourGroupCreate");
					}

					// Redirecting to the same URL after a save means a browser reload does not
					// post the form again.
					return Redirect(Request.RawUrl);
				}

				// Re-renders through the GET action, which rebuilds the page data; the validation
				// errors stay in ModelState for the view.
				return TourGroupEdit(id);
			}
		}

		[Route("/tour-admin/new"), Authorize]
		public ActionResult TourGroupCreate()
		{
			if (IsMissingData())
			{
				return MissingData();
			}

			SetSubNavSelected("Create");
			ViewData["PageTourName"] = "Create";
			SetTitle("Create Tour Group");
			SetSaveButton("Create");
			return View("TourGroupEdit");
		}

		[Authorize, HttpPost, ValidateInput(false)]
		public ActionResult TourGroupCreate(TourGroupEdit input)
		{
			if (ModelState.IsValid)
			{
				// The new group is attached to the context before Read fills it, so the save
				// inserts it and data.ID can be used in the redirect.
				var data = new TourGroup();
				Database.TourGroups.AddObject(data);
				input.Read(data);

				// Images
				SaveImage(data, input.Gallery.Caption, "TourImages");

				SaveDatabaseAndClearCache();
				this.SetStatus("Tour Group '{0}' has been created.", data.InternalName);

				if (this.GetSubmittedCommand() == SaveAndAddAnotherCommand)
				{
					return RedirectToAction("TourGroupCreate");
				}
				else
				{
					return RedirectToAction("TourGroupEdit", new { data.ID });
				}
			}
			else
			{
				return TourGroupCreate();
			}
		}

		[Route("/tour-admin/{id}/tours"), Authorize]
		public ActionResult TourList(Guid id)
		{
			var data = Database.TourGroups.ById(id);
			ViewData["PageTourName"] = data.InternalName;
			ViewData["PageTourGroupID"] = data.ID;

			SetSubNavSelected("Tours");
			SetTitle("Tour List for tour group '{0}'", data.InternalName);

			// The tours for the accordion are ordered by SortOrder.
			this.SetAccordionData(data.Tours.OrderBy(t => t.SortOrder));
			return View("TourList");
		}

		[Route("/tour-admin/{id}/tours/create"), Authorize]
		public ActionResult TourCreate(Guid id)
		{
			var group = Database.TourGroups.ById(id);
			ViewData["PageTourName"] = group.InternalName;

			SetSubNavSelected("Tours");
			SetTitle("Create tour for tour group '{0}'", group.InternalName);
			SetSaveButton("Create");
			ViewData["PageMapPointList"] = group.MapPoints.OrderBy(p => p.SortOrder).ToArray();
			SetTourPageMetaData();

			return View("TourEdit");
		}

		/// <summary>
		/// Fills the lookup lists for the tour form. PageLocationList and
		/// PageDestinationLocationList share one array. When id is given, that tour is left out of
		/// the related tours list so it cannot be offered as related to itself.
		/// </summary>
		private void SetTourPageMetaData(Guid? id = null)
		{
			ViewData["PageDurationList"] = Database.Durations.ToArray();
			ViewData["PageLocationList"] = ViewData["PageDestinationLocationList"] = Database.Locations.ToArray();
			ViewData["PageCategoryList"] = Database.Categories.ToArray();
			ViewData["PageRelatedToursList"] = (id.HasValue ? Database.Tours.Where(t => t.ID != id) : Database.Tours).ToArray();
		}

		/// <summary>
		/// Probes for a free code by adding -1, -2 and so on to the original code, which gives
		/// "ALPS", then "ALPS-1", then "ALPS-2". The suffix always goes on from.Code, so it never
		/// builds up as "ALPS-1-2". The loop stops when no tour holds the candidate or the only
		/// holder is the tour itself. Each pass runs one query.
		/// </summary>
		private static string GenerateUniqueCode(Tour from)
		{
			string finalResult = from.Code;
			int idx = 1;

			while (true)
			{
				var existingCode = Database.Tours.FirstOrDefault(t => t.Code == finalResult);

				if (existingCode == null || existingCode.ID == from.ID)
					break;

				finalResult = string.Format("{0}-{1}", from.Code, idx);
				idx++;
			}

			return finalResult;
		}

		[Authorize, HttpPost, ValidateInput(false)]
		public ActionResult TourCreate(Guid id, TourEdit input, HttpPostedFileBase topFive)
		{
			if (ModelState.IsValid)
			{
				var group = Database.TourGroups.ById(id);
				// TourInfo and TourMapInfo are created empty before Read, with RouteData starting
				// as an empty string.
				var data = new Tour()
				{
					TourInfo = new TourInfo { },
                    TourMapInfo = new TourMapInfo { RouteData = "" }
				};

				input.Read(data);

				bool changed = false;

				// The new tour is not yet in any group when this check runs, so any match is
				// another tour and its code has to be replaced.
				if (Database.Tours.Any(t => t.Code == data.Code))
				{
					data.Code = GenerateUniqueCode(data);
					changed = true;
				}

				group.Tours.Add(data);
				// TimeModified is stored in the server's local time.
				data.TimeModified = DateTime.Now;

				// Images
				SaveImage(data, input.Gallery.Caption, "TourImages");
				// The uploaded topFive file is stored in the "TopFiveImages" folder alongside the
				// gallery image.
				SaveImage(true, data.TopFiveImageID, "TopFiveImages", data, "", topFive);

				SaveDatabaseAndClearCache();

				// A replaced code is reported as an alert rather than a status, because the saved
				// code differs from what the user typed.
				if (changed)
				{
					this.SetAlert("Tour '{0}' for tour group '{1}' has been created, however the code entered was already in use, the system has assigned a new code.", data.DisplayName, group.InternalName);
				}
				else
				{
					this.SetStatus("Tour '{0}' for tour group '{1}' has been created.", data.DisplayName, group.InternalName);
				}

				if (this.GetSubmittedCommand() == SaveAndAddAnotherCommand)
				{
					return RedirectToAction("TourCreate");
				}
				else
				{
					return RedirectToAction("Tour", new { id, tour = data.ID });
				}
			}
			else
			{
				return TourCreate(id);
			}
		}

		[Route("/tour-admin/{id}/tours/{tour}"), Authorize]
		public ActionResult Tour(Guid id, Guid tour)
		{
			var group = Database.TourGroups.ById(id);
			ViewData["PageTourName"] = group.InternalName;
			ViewData["PageLocationList"] = Database.Locations.ToArray();
			// First throws if the tour does not belong to this group, so only tours under the
			// group in the URL can be opened.
			var data = group.Tours.First(p => p.ID == tour);
			ViewData["PreviewUrl"] = Url.Tour(data);

			SetSubNavSelected("Tours");
			SetTitle("Edit tour '{1}' for tour group '{0}'", group.InternalName, data.DisplayName);
			ViewData["PageSaveText"] = string.Format(SaveCommand, data.DisplayName);
			ViewData["PageMapPointList"] = group.MapPoints.OrderBy(p => p.SortOrder).ToArray();
			ViewData["TopFiveImageID"] = data.TopFiveImageID;
			// Passing the tour's id keeps it out of its own related tours list.
			SetTourPageMetaData(data.ID);

			return View("TourEdit", new TourEdit(data));
		}

		[Authorize, HttpPost, ValidateInput(false)]
		public ActionResult Tour(Guid id, Guid tour, TourEdit input, HttpPostedFileBase topFive)
		{
			if (ModelState.IsValid)
			{
				// Here the delete command sits inside the ModelState check, so a form that fails
				// validation redisplays rather than deleting.
				if (this.GetSubmittedCommand() == DeleteCommand)
				{
					// Delete
					var group = Database.TourGroups.ById(id);

					var data = group.Tours.First(t => t.ID == tour);
					data.Delete();

					SaveDatabaseAndClearCache();
					this.SetStatus("Tour '{0}' for tour group '{1}' has been deleted.", data.DisplayName, group.InternalName);
					return RedirectToAction("TourList");
				}
				else
				{
					// Save
					var group = Database.TourGroups.ById(id);
					var data = group.Tours.First(t => t.ID == tour);
					input.Read(data);

					bool changed = false;
					// The tour's own id is excluded, so saving it again with its current code does
					// not count as a clash.
					if (Database.Tours.Any(t => t.Code == data.Code && t.ID != data.ID))
					{
						data.Code = GenerateUniqueCode(data);
						changed = true;
					}
					
					data.TimeModified = DateTime.Now;

					// Images
					SaveImage(data, input.Gallery.Caption, "TourImages");
					SaveImage(true, data.TopFiveImageID, "TopFiveImages", data, "", topFive);

					// Tour & Group
					SaveDatabaseAndClearCache();

					if (changed)
					{
						this.SetAlert("Tour '{0}' for tour group '{1}' has been saved, however the code entered was already in use, the system has assigned a new code.", data.DisplayName, group.InternalName);
					}
					else
					{
						this.SetStatus("Tour '{0}' for tour group '{1}' has been saved.", data.DisplayName, group.InternalName);
					}

					return RedirectToAction(this.GetSubmittedCommand() == SaveAndAddAnotherCommand ? "TourCreate" : "Tour");
				}
			}
			else
			{
				return Tour(id, tour);
			}
		}

		[Route("/tour-admin/{id}/points"), Authorize]
		public ActionResult MapPointCreate(Guid id)
		{
			var group = Database.TourGroups.ById(id);
			ViewData["PageTourName"] = group.InternalName;

			SetSubNavSelected("Map Points");
			SetTitle("Create map point for tour group '{0}'", group.InternalName);
			SetSaveButton("Create");
			this.SetAccordionData(group.MapPoints.OrderBy(p => p.SortOrder));

			return View("MapPointEdit");
		}

		[Authorize, HttpPost, ValidateInput(false)]
		public ActionResult MapPointCreate(Guid id, MapPointEdit input)
		{
			if (ModelState.IsValid)
			{
				var group = Database.TourGroups.ById(id);
				var data = new MapPoint();
				// The point is added to the group's MapPoints before Read fills it, which links it
				// to this group.
				group.MapPoints.Add(data);
				input.Read(data);

				SaveDatabaseAndClearCache();
				this.SetStatus("Map point '{0}' for tour group '{1}' has been created.", data.GetFullName(), group.InternalName);

				return RedirectToAction("MapPointEdit", new { id, point = data.ID });
			}
			else
			{
				return MapPointCreate(id);
			}
		}

		[Route("/tour-admin/{id}/points/{point}"), Authorize]
		public ActionResult MapPointEdit(Guid id, Guid point)
		{
			var group = Database.TourGroups.ById(id);
			ViewData["PageTourName"] = group.InternalName;
			var data = group.MapPoints.First(p => p.ID == point);

			SetSubNavSelected("Map Points");
			SetTitle("Edit map point '{1}' for tour group '{0}'", group.InternalName, data.GetFullName());
			SetSaveButton(SaveCommand, data.GetFullName());
			this.SetAccordionData(group.MapPoints.OrderBy(p => p.SortOrder), data);

			return View("MapPointEdit", new MapPointEdit(data));
		}

		[Authorize, HttpPost, ValidateInput(false)]
		public ActionResult MapPointEdit(Guid id, Guid point, MapPointEdit input)
		{
			var group = Database.TourGroups.ById(id);
			var data = group.MapPoints.First(p => p.ID == point);

			// Only SaveCommand and DeleteCommand do work here. Any other command, or a save that
			// fails validation, falls through and redisplays the form.
			if (this.GetSubmittedCommand() == SaveCommand)
			{
				// Save
				if (ModelState.IsValid)
				{
					input.Read(data);

					SaveDatabaseAndClearCache();
					this.SetStatus("Map point '{0}' for tour group '{1}' has been saved.", data.GetFullName(), group.InternalName);
					return RedirectToAction("MapPointEdit");
				}
			}
			else if (this.GetSubmittedCommand() == DeleteCommand)
			{
				// Delete...also have to remove it from all tours.
				data.OldTourIDs = data.TourMapPoints.Select(p => p.Tour).Select(t => t.ID).ToArray();
				data.TourMapPoints.Clear();

				Database.MapPoints.DeleteObject(data);

				SaveDatabaseAndClearCache();
				this.SetStatus("Map point '{0}' for tour group '{1}' has been deleted.", data.GetFullName(), group.InternalName);

				return RedirectToAction("MapPointCreate");
			}

			// Reached after a failed save or an unknown command, this redisplays the edit page
			// with the current errors.
			return MapPointEdit(id, point);
		}
	}
}
