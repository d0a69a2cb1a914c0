/*
 * Form model for an agent's enquiry made on behalf of a customer. Its fields sit in two nested
 * groups, so binding fills SenderDetails and CustomerDetails separately. Validation comes only
 * from the data annotations on each field.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.DataAnnotations;

namespace ElbeVel.Web.Views.Cms
{
	public class AgentContactUs
	{
		public SenderDetailsData SenderDetails { get; set; }
		public CustomerDetailsData CustomerDetails { get; set; }

		public class SenderDetailsData
		{
			[Required(ErrorMessage = "Please enter your company name.")]
			public string CompanyName { get; set; }

			[Required(ErrorMessage = "Please enter your first name."), DisplayName("Your First Name")]
			public string FirstName { get; set; }

			[Required(ErrorMessage = "Please enter your last name."), DisplayName("Your Last Name")]
			public string LastName { get; set; }

			/// <summary>
			/// The pattern needs a local part of letters, digits and ._%+-, then an @, then a
			/// domain. The final label must be 2 to 4 letters, so an ending of 5 or more letters is
			/// rejected.
			/// </summary>
			[Required(ErrorMessage = "Please enter your email address."), RegularExpression("^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,4}$", ErrorMessage = "Please enter a valid email address.")]
			public string EmailAddress { get; set; }

			/// <summary>
			/// Optional, with no validation.
			/// </summary>
			public string ReferenceNumber { get; set; }
		}

		public class CustomerDetailsData
		{
			[DisplayName("Title"), UIHint("TitleDropDown")]
			public string Title { get; set; }

			[Required(ErrorMessage = "Please enter the customer's first name."), DisplayName("Their First Name")]
			public string CustomerFirstName { get; set; }

			[Required(ErrorMessage = "Please enter the customer's last name."), DisplayName("Their Last Name")]
			public string CustomerLastName { get; set; }
			
			[DisplayName("Adults"), UIHint("NumberDropDown")]
			public int NumberOfAdults { get; set; }
			
			/// <summary>
			/// The age ranges appear only in the labels; nothing checks the ages.
			/// </summary>
			[DisplayName("Children (5-14 yrs)"), UIHint("NumberDropDown")]
			public int NumberOfChildren { get; set; }

			[DisplayName("Infants (0-4 yrs)"), UIHint("NumberDropDown")]
			public int NumberOfInfants { get; set; }

			/// <summary>
			/// Tour code and travel date are the only required customer fields besides the names.
			/// </summary>
			[DisplayName("Tour code"), Required]
			public string TourCode { get; set; }

			[DisplayName("Date of travel"), Required]
			public DateTime DateOfTravel { get; set; }

			/// <summary>
			/// Nationality, the pick-up and drop-off points and OtherInformation carry no
			/// validation.
			/// </summary>
			public string Nationality { get; set; }

			[DisplayName("Pick Up Point")]
			public string PickUp { get; set; }

			[DisplayName("Drop Off Point")]
			public string DropOff { get; set; }

			public string OtherInformation { get; set; }
		}
	}
}
