/*
 * Serves the public contact and agent enquiry pages and e-mails what visitors submit. Both GET
 * actions load their CMS page by key, expose its meta title and description to the view, and tie
 * the cached response to the "Pages" cache item. Both POST actions build a message to the address
 * in the ContactUsTo app setting, with the sender as reply-to, and send it over SSL. They then set
 * a status message and redirect back to the page. The general form sends a plain-text body, while
 * the agent form sends an HTML body built one labelled field per line.
 */
using System.Net.Mail;
using ElbeVel.Web.Extensions;
using ControllerBase = ElbeVel.Web.Extensions.ControllerBase;
using ElbeVel.Web.Extensions.UI;
using ElbeVel.Web.Views.Cms;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.UI;
using Flow.WebPortal.Core;
using Flow.WebPortal.Entities;
using Endev.Web.Routing;
using System.Text;

namespace ElbeVel.Web.Controllers
{
    public class ContactController : ControllerBase
    {
        [Route("/contact-us")]
        public ActionResult ContactUs()
        {
            // Makes any cached copy of this response invalid once the "Pages" cache item changes
            // or is removed.
            Response.AddCacheItemDependency("Pages");

            var data = GetCmsData("contact-us");
            ViewData["CmsPage"] = data;
            ViewData["MetaDescription"] = data.MetaDescription;
            ViewData["MetaTitle"] = data.MetaTitle;
            return View();
        }

        [HttpPost]
        public ActionResult ContactUs(ContactUs input)
        {
            var message = new MailMessage();
            // The recipient comes from configuration. The visitor's address goes only into
            // Reply-To, so replying to the e-mail reaches them. A malformed visitor address makes
            // the MailAddress constructor throw before anything is sent.
            message.To.Add(new MailAddress(ConfigurationManager.AppSettings["ContactUsTo"]));
            message.ReplyToList.Add(new MailAddress(input.EmailAddress, input.FromName));
            // The body is plain text, with \r\n separating the header line, the label line and the
            // visitor's message.
            message.Body = string.Format("New website enquiry from {0}, {1}\r\nThe enquiry is:\r\n{2}", input.FromName, input.EmailAddress, input.Message);
            message.Subject = input.Subject;

            // A new SmtpClient with no host set takes its server settings from the application's
            // mail configuration. If sending throws, the status message below is never set.
            new SmtpClient { EnableSsl = true }.Send(message);

            this.SetStatus("A message has been sent to our team. We will respond to your query shortly.");
            return RedirectToAction("ContactUs");
        }

        [Route("/agents")]
        public ActionResult AgentContactUs()
        {
            Response.AddCacheItemDependency("Pages");

            // Uses the same steps as ContactUs, with the "agents" CMS page.
            var data = GetCmsData("agents");
            ViewData["CmsPage"] = data;
            ViewData["MetaDescription"] = data.MetaDescription;
            ViewData["MetaTitle"] = data.MetaTitle;
            return View();
        }

        /// <summary>
        /// Writes one "label:value &lt;br /&gt;" entry. Both parts are HTML-encoded because the
        /// agent message body is sent as HTML, so visitor text shows as literal text.
        /// </summary>
        private void AppendWithNewLine(StringBuilder sb, string label, string data)
        {
            sb.AppendFormat("{0}:{1} <br />", HttpUtility.HtmlEncode(label), HttpUtility.HtmlEncode(data));
        }
        [HttpPost]
        public ActionResult AgentContactUs(AgentContactUs input)
        {
            var message = new MailMessage();
            message.To.Add(new MailAddress(ConfigurationManager.AppSettings["ContactUsTo"]));
            // The reply-to display name joins the first and last names with one space.
            message.ReplyToList.Add(new MailAddress(input.SenderDetails.EmailAddress, input.SenderDetails.FirstName + " " + input.SenderDetails.LastName));
            message.Body = BuildMessage(input);
            message.IsBodyHtml = true;
            message.Subject = "New agent form entry";

            new SmtpClient { EnableSsl = true }.Send(message);

            this.SetStatus("A message has been sent to our team. We will respond to your query shortly.");
            return RedirectToAction("AgentContactUs");
        }
        /// <summary>
        /// Writes the sender's details first and then the customer's, in a fixed order, one field
        /// per line. Counts use their default ToString. The travel date is written as two-digit
        /// day, two-digit month and four-digit year, separated by slashes.
        /// </summary>
        private string BuildMessage(AgentContactUs input)
        {
            var emailContent = new StringBuilder();

            AppendWithNewLine(emailContent, "Agent first name", input.SenderDetails.FirstName);
            AppendWithNewLine(emailContent, "Agent last name", input.SenderDetails.LastName);
            AppendWithNewLine(emailContent, "Agent email", input.SenderDetails.EmailAddress);
            AppendWithNewLine(emailContent, "Agent company", input.SenderDetails.CompanyName);
            AppendWithNewLine(emailContent, "Ref no.", input.SenderDetails.ReferenceNumber);
            AppendWithNewLine(emailContent, "Customer tile", input.CustomerDetails.Title);
            AppendWithNewLine(emailContent, "Customer first name", input.CustomerDetails.CustomerFirstName);
            AppendWithNewLine(emailContent, "Customer last name", input.CustomerDetails.CustomerLastName);
            AppendWithNewLine(emailContent, "Number of adults", input.CustomerDetails.NumberOfAdults.ToString());
            AppendWithNewLine(emailContent, "Number of children", input.CustomerDetails.NumberOfChildren.ToString());
            AppendWithNewLine(emailContent, "Number of infants", input.CustomerDetails.NumberOfInfants.ToString());
            AppendWithNewLine(emailContent, "Tour code", input.CustomerDetails.TourCode);
            AppendWithNewLine(emailContent, "Date of travel", input.CustomerDetails.DateOfTravel.ToString("dd/MM/yyyy"));
            AppendWithNewLine(emailContent, "Customer nationality", input.CustomerDetails.Nationality);
            AppendWithNewLine(emailContent, "Pickup", input.CustomerDetails.PickUp);
            AppendWithNewLine(emailContent, "Drop off ", input.CustomerDetails.DropOff);
            AppendWithNewLine(emailContent, "Other information ", input.CustomerDetails.OtherInformation);
        
            return emailContent.ToString();
        }
    }
}
