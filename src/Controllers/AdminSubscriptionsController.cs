/*
 * Exports every subscription as a CSV download. The GET shows a page whose form posts back, and
 * the POST writes rows ordered by subscription time straight into the response, then ends the
 * request.
 */
using System;
using System.Linq;
using System.Web.Mvc;
using Endev.Data;
using Endev.Web.Routing;
using Flow.WebPortal.Core;


namespace ElbeVel.Web.Controllers
{
	public class AdminSubscriptionsController : AdminControllerBase
	{
        [Route("/admin/subscriptions")]
        [Authorize]
        public ActionResult Index()
        {
            SetTitle("Subscriptions");
            return View();
        }

        [HttpPost]
        [Authorize]
        public ActionResult Index(string nothing = "")
		{
            var sw = new CsvWriter<SubscriptionData>();
            // ToArray runs the query first, so Request.Url and Url.Action are called in memory for
            // each row; the link is absolute, built from scheme, host and port plus the
            // UnSubscribe action path.
            sw.DataSource = Database.Subscriptions.OrderBy(s => s.TimeSubscribed).ToArray().Select(s => new SubscriptionData
                                                                                                               {
                                                                                                                   Email = s.Email,
                                                                                                                   Subscribed = s.TimeSubscribed,
																												   UnSubscribed = s.TimeUnsubscribed == null ? "" : s.TimeUnsubscribed.ToString(),
																												   UnsubscribeUrl = Request.Url.GetLeftPart(UriPartial.Authority) + Url.Action("UnSubscribe", "General", new { id = s.ID })
                                                                                                               });
            // Clearing the response discards anything already buffered so the download holds only
            // CSV text.
            Response.Clear();
            Response.ContentType = "application/x-excel";
            // The file name carries the export date as day, month and four-digit year.
            Response.AddHeader("content-disposition", string.Format("attachment; filename=Subscriptions-{0}.csv", System.DateTime.Now.ToString("ddMMyyyy")));
            sw.WriteCsv(Response.Output);
            // CompleteRequest ends the request after the CSV is written, so the null return never
            // renders a view (on Mono, Response.End's thread abort reaches the error module).
            HttpContext.ApplicationInstance.CompleteRequest();
			return null;
		}

        #region Nested type: SubscriptionData

        /// <summary>
        /// Each instance is one row handed to the CSV writer; UnSubscribed is text so a missing
        /// time becomes an empty string.
        /// </summary>
        public class SubscriptionData
        {
            public string Email { get; set; }
            public System.DateTime Subscribed { get; set; }
			public string UnsubscribeUrl { get; set; }
			public string UnSubscribed { get; set; }
        }

        #endregion
    }
}
