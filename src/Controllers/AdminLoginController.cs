/*
 * Handles admin sign-in and sign-out with forms authentication. A posted login is checked against
 * the stored user logins. On success, an auth cookie carrying the user's ID is issued, and the
 * browser goes either to a return URL accepted by IsSafeReturnUrl or to the splash page.
 */
using System;
using System.Web;
using System.Web.Mvc;
using System.Web.Security;
using Flow.WebPortal.Core;
using Flow.WebPortal.Queries;
using ElbeVel.Web.Extensions;
using ElbeVel.Web.Views.AdminLogin;
using ElbeVel.Web.Extensions.UI;
using Endev.Web.Routing;

namespace ElbeVel.Web.Controllers
{
    public class AdminLoginController : AdminControllerBase
    {
        [Route("/admin")]
        public ActionResult Index()
        {
            return RedirectToAction("Login");
        }

        [Route("/admin/login")]
        public ActionResult Login()
        {
            return View();
        }

        [HttpPost]
        public ActionResult Login(LoginModel model, string returnUrl)
        {
            if (ModelState.IsValid)
            {
                var user = UserLoginQueries.Validate(Database.UserLogins, model.Email, model.Password);
                if (user != null)
                {
                    // The "N" format writes the ID as 32 hex digits without hyphens. Passing false
                    // makes the cookie last only for the browser session.
                    FormsAuthentication.SetAuthCookie(user.ID.ToString("N"), false);

                    if (returnUrl != null && IsSafeReturnUrl(returnUrl))
                        return Redirect(returnUrl);

                    return RedirectToAction("Splash");
                }
                this.SetAlert("The login credentials specified were invalid.");
            }

            // Reached both for an invalid model, with no alert, and for rejected credentials, with
            // the alert set above; in both cases the login view is shown again.
            return Login();
        }

        [Route("/admin/splash"), Authorize]
        public ActionResult Splash()
        {
            return View();
        }

        [Route("/admin/logout")]
        public ActionResult Logout()
        {
            FormsAuthentication.SignOut();
            return Redirect("/");
        }
    }
}
