/*
 * Public contact form model. All four fields are required, each with its own message. The email
 * must match the same pattern the other forms use, which allows a final label of 2 to 4 letters.
 */
using System.ComponentModel.DataAnnotations;

namespace ElbeVel.Web.Views.Cms
{
	public class ContactUs
	{
		[Required(ErrorMessage="Please enter your name.")]
		public string FromName { get; set; }

		[Required(ErrorMessage = "Please enter your email address."), RegularExpression("^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,4}$", ErrorMessage="Please enter a valid email address.")]
		public string EmailAddress { get; set; }

		[Required(ErrorMessage = "Please enter a message subject.")]
		public string Subject { get; set; }

		[Required(ErrorMessage = "Please enter a message."), UIHint("MultiText")]
		public string Message { get; set; }
	}
}
