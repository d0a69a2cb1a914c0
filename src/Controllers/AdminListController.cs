/*
 * Lets an admin view and edit three lookup lists (durations, locations and categories) through one
 * shared "List" view. Each GET action reads the rows, maps them to ID/name pairs and passes the
 * serialized pairs to the view. Each POST action deserializes the edited pairs and hands them to
 * UpdateList, together with the entity set, delegates that create and update rows, and the related
 * collections for that list type. The database is saved whether or not UpdateList reports a
 * failure, and the browser is then redirected back to the same page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Flow.WebPortal.Queries;
using ElbeVel.Web.Extensions;
using ElbeVel.Web.Extensions.UI;
using Endev.Data;
using Endev.Web.Routing;

namespace ElbeVel.Web.Controllers
{
    public class AdminListController : AdminControllerBase
    {
        [Route("/list-admin/durations")]
        [Authorize]
        public ActionResult Durations()
        {
            // Ordering by SortOrder shows durations in their saved order. AsEnumerable makes the
            // NamedValue constructor run in memory instead of being translated into the database
            // query.
            var values = Database.Durations.OrderBy(d => d.SortOrder).AsEnumerable().Select(d => new NamedValue(d.ID, d.Name)).ToArray();

            ViewData["About"] = "These are used for tours' durations and in the advanced search.";
            // Only durations and categories turn sorting on; locations are listed alphabetically
            // by name instead.
            ViewData["AllowSorting"] = true;

            SetNavSelection("Durations");
            SetTitle("Durations");
            return View("List", Serialize(values));
        }

        [HttpPost, Authorize]
        public ActionResult Durations(String values)
        {
            NamedValue[] valuesArray = Deserialize(values);

            // The index that UpdateList passes to the create and update delegates becomes
            // SortOrder, so the order of the submitted array is the stored order. The last
            // delegate names the tours-info rows linked to a duration.
            bool failed = UpdateList(
                Database.Durations,
                valuesArray,
                d => d.ID,
                (n, i) => new Duration { Name = n, SortOrder = i },
                (item, i, n) =>
                {
                    item.Name = n;
                    item.SortOrder = i;
                },
                d => d.TourInfoes);

            // This runs even when failed is true, so additions and renames are kept alongside the
            // items that could not be removed.
            SaveDatabaseAndClearCache();

            if (failed)
                this.SetAlert("The durations list has been saved, but some items could not be deleted because they are in use.");
            else
                this.SetStatus("The durations list has been saved.");

            // Redirecting to the same URL after the post means a browser refresh reloads the list
            // instead of resubmitting the form.
            return Redirect(Request.RawUrl);
        }

        [Route("/list-admin/locations")]
        [Authorize]
        public ActionResult Locations()
        {
            var values = Database.Locations.OrderBy(d => d.Name).AsEnumerable().Select(d => new NamedValue(d.ID, d.Name)).ToArray();

            ViewData["About"] = "These are used for tours' departure and destination points and in the advanced search.";
            SetTitle("Locations");
            SetNavSelection("Locations");
            return View("List", Serialize(values));
        }

        [HttpPost, Authorize]
        public ActionResult Locations(string values)
        {
            NamedValue[] valuesArray = Deserialize(values);

            // Locations have no SortOrder, so both delegates ignore the index. Two related
            // collections, tours and tours info, are passed for locations.
            bool failed = UpdateList(
                Database.Locations,
                valuesArray,
                d => d.ID,
                (n, i) => new Location { Name = n },
                (item, i, n) => item.Name = n,
                l => l.Tours,
                l => l.TourInfoes);

            SaveDatabaseAndClearCache();

            if (failed)
                this.SetAlert("The locations list has been saved, but some items could not be deleted because they are in use.");
            else
                this.SetStatus("The locations list has been saved.");

            return Redirect(Request.RawUrl);
        }

        [Route("/list-admin/categories")]
        [Authorize]
        public ActionResult Categories()
        {
            var values = Database.Categories.OrderBy(d => d.SortOrder).AsEnumerable().Select(d => new NamedValue(d.ID, d.DisplayName)).ToArray();

            ViewData["About"] = "These are used for tours' categories and on the home page.";
            ViewData["AllowSorting"] = true;

            SetTitle("Categories");
            SetNavSelection("Categories");
            return View("List", Serialize(values));
        }

        [HttpPost, Authorize]
        public ActionResult Categories(String values)
        {
            NamedValue[] valuesArray = Deserialize(values);

            // Follows the same pattern as durations, but the name is written to DisplayName.
            bool failed = UpdateList(
                Database.Categories,
                valuesArray,
                d => d.ID,
                (n, i) => new Category { DisplayName = n, SortOrder = i },
                (item, i, n) =>
                {
                    item.DisplayName = n;
                    item.SortOrder = i;
                },
                c => c.Tours);

            SaveDatabaseAndClearCache();

            if (failed)
                this.SetAlert("The categories list has been saved, but some items could not be deleted because they are in use.");
            else
                this.SetStatus("The categories list has been saved.");

            return Redirect(Request.RawUrl);
        }
    }
}
