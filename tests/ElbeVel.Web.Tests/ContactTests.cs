/*
 * Tests of the two enquiry forms. Each posts its fields, checks the redirect back to the form,
 * then finds the sent mail with Mail.Find by a tagged line and checks its headers and body. The
 * contact form sends plain text with the visitor as Reply-To. The agent form sends HTML built from
 * nested SenderDetails and CustomerDetails fields.
 */
using System.Net;
using Xunit;

namespace ElbeVel.Web.Tests
{
	public class ContactTests
	{
		[Fact]
		public void Contact_form_mails_the_enquiry_to_ContactUsTo_with_the_visitor_in_reply_to()
		{
			var tag = Data.Tag();
			using (var site = new Site(false))
			{
				Assert.Contains("action=\"/contact-us\"", site.Text("/contact-us"));
				var response = site.Post("/contact-us", "FromName", "Ann " + tag, "EmailAddress", tag + "@example.org", "Subject", "Subject " + tag, "Message", "Question " + tag);
				Assert.Equal(HttpStatusCode.Found, response.StatusCode);
				Assert.Equal("/contact-us", response.Headers.Location.OriginalString);
				// The confirmation appears on the next GET after the redirect.
				Assert.Contains("A message has been sent to our team.", site.Text("/contact-us"));
			}
			// The mail is looked up after the site is disposed; the tagged subject picks this
			// test's message out of all sent mail.
			var mail = Mail.Find("Subject: Subject " + tag);
			Assert.Contains("To: enquiries@example.com", mail);
			Assert.Contains("Reply-To: \"Ann " + tag + "\" <" + tag + "@example.org>", mail);
			Assert.Contains("Content-Type: text/plain", mail);
			Assert.Contains("New website enquiry from Ann " + tag + ", " + tag + "@example.org", mail);
			Assert.Contains("Question " + tag, mail);
		}

		[Fact]
		public void Agent_form_posts_its_nested_fields_and_mails_them_as_html()
		{
			var tag = Data.Tag();
			using (var site = new Site(false))
			{
				var html = site.Text("/agents");
				Assert.Contains("name=\"SenderDetails.FirstName\"", html);
				Assert.Contains("<option value=\"Dr\">Dr</option>", html);
				Assert.Contains("<option value=\"2\">Two</option>", html);
				// Field names use dotted prefixes so they bind to the nested SenderDetails and
				// CustomerDetails parts of the form.
				var response = site.Post("/agents", "SenderDetails.CompanyName", "Acme & " + tag, "SenderDetails.FirstName", "Ann", "SenderDetails.LastName", "Agent",
					"SenderDetails.EmailAddress", tag + "@agent.example", "SenderDetails.ReferenceNumber", "R" + tag, "CustomerDetails.Title", "Dr",
					"CustomerDetails.CustomerFirstName", "Cus", "CustomerDetails.CustomerLastName", "Tomer", "CustomerDetails.NumberOfAdults", "2",
					"CustomerDetails.NumberOfChildren", "1", "CustomerDetails.NumberOfInfants", "0", "CustomerDetails.TourCode", "01A",
					"CustomerDetails.DateOfTravel", "2027-03-05", "CustomerDetails.PickUp", "Hotel", "CustomerDetails.DropOff", "Airport");
				Assert.Equal("/agents", response.Headers.Location.OriginalString);
			}
			var mail = Mail.Find("Ref no.:R" + tag);
			Assert.Contains("Reply-To: \"Ann Agent\" <" + tag + "@agent.example>", mail);
			Assert.Contains("Content-Type: text/html", mail);
			// The ampersand in the company name must arrive HTML-encoded, and the travel date is
			// expected in day/month/year order. The labels are matched exactly as the mail writes
			// them.
			foreach (var part in new[] { "Agent company:Acme &amp; " + tag, "Customer tile:Dr", "Customer last name:Tomer", "Number of adults:2",
				"Number of children:1", "Date of travel:05/03/2027", "Drop off :Airport <br />" })
				Assert.Contains(part, mail);
		}
	}
}
