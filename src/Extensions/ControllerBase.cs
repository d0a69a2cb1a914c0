/*
 * Shared controller plumbing for the site. Before each action it resolves the signed-in user by
 * the Guid stored as the identity name and sets Authentication.CurrentUser. Helpers write page
 * title, save text and navigation selection into ViewData, build validated sort strings, serialize
 * NamedValue lists and fetch CMS pages by URL name.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Endev.Base;
using Endev.Web;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Flow.WebPortal.Queries;


namespace ElbeVel.Web.Extensions
{
    public abstract class ControllerBase : Controller
    {
        protected override void OnActionExecuting(ActionExecutingContext filterContext)
        {
            // Set the user instance objects.

            if (Request.IsAuthenticated)
            {
                // The identity name must parse as a Guid; a user missing from the table leaves
                // CurrentUser unset.
                var user = UserLoginQueries.ById(Database.UserLogins, new Guid(HttpContext.User.Identity.Name));
                if (user != null)
                    Authentication.CurrentUser.SetValue(user);
            }

            // Run whatever.

            base.OnActionExecuting(filterContext);
        }

        protected int DefaultPageSize = 10;

        protected static bool IsSafeReturnUrl(string returnUrl)
        {
            // A leading slash keeps the target on this site, and rejecting "//" and a leading "/\"
            // stops protocol-relative URLs that would leave it.
            return returnUrl.StartsWith("/") && !returnUrl.Contains("//") && !returnUrl.StartsWith("/\\");
        }

        protected static string TranslateSortKey(string sortkey)
        {
            // Each comma-separated key becomes one term: "Title, -TimeModified" gives "it.Title,
            // it.TimeModified desc".
            return sortkey.Split(',')
                .Select(s => s.Trim())
                .Select(s => s.StartsWith("-") ? "it." + SortField(s.TrimStart('-')) + " desc" : "it." + SortField(s))
                .Join(", ");
        }

        private static string SortField(string name)
        {
            // Each dotted part must be non-empty, must not start with a digit and may contain only
            // letters, digits and underscores; "Page.Title" passes, while "", "-" alone or "a..b"
            // throw.
            var valid = name.Split('.').All(part => part.Length > 0 && !char.IsDigit(part[0]) && part.All(c => char.IsLetterOrDigit(c) || c == '_'));
            if (!valid)
                throw new ArgumentException("Invalid sort key.", "sortkey");
            return name;
        }

        public void SetTitle(string format, params object[] args)
        {
            ViewData["PageTitleText"] = string.Format(format, args);
        }

        public void SetSaveButton(string format, params object[] args)
        {
            ViewData["PageSaveText"] = string.Format(format, args);
        }

        protected void SetNavSelection(string navLink)
        {
            ViewData["PageSelectedLink"] = navLink;
        }

        protected void SetSubNavSelected(string subNavLink)
        {
            ViewData["SubnavSelectedLink"] = subNavLink;
        }

        /// <summary>
        /// Pairs an optional ID with a name; a null ID marks an entry that has no row yet.
        /// </summary>
        protected struct NamedValue
        {
            public NamedValue(Guid? id, string name)
            {
                ID = id;
                Name = name;
            }

            public Guid? ID;
            public string Name;
        }

        protected static object Serialize(NamedValue[] data)
        {
            return Endev.Web.Json.Serialize(data);
        }

        protected static NamedValue[] Deserialize(string serialized)
        {
            return Endev.Web.Json.Deserialize<NamedValue[]>(serialized);
        }

        protected CmsPage GetCmsData(string key)
        {
            // ShowFacebook is copied to ViewBag only when a page matches; otherwise null is
            // returned and ViewBag is untouched.
            var result = Database.CmsPages.FirstOrDefault(c => c.UrlName == key);
            if (result != null)
                ViewBag.ShowFacebook = result.ShowFacebook;
            return result;
        }
    }
}
