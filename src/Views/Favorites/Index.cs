/*
 * Favorites page model that holds the email for a Basket, plus a subscription opt-in flag.
 */
using System.ComponentModel.DataAnnotations;
using Flow.WebPortal.Entities;

namespace ElbeVel.Web.Views.Favorites
{
    public class Index
    {
        [Required(ErrorMessage = "Please enter your email address."), RegularExpression("^[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\\.[a-zA-Z]{2,4}$", ErrorMessage="Please enter a valid email address.")]
        public string EmailAddress { get; set; }
        public bool Subscribe { get; set; }

        public bool EmailIsSet { get; set; }

        public Index()
        {
        }

        public Index(Basket data)
        {
            // True only when the basket's Email is neither null nor empty.
            EmailIsSet = !string.IsNullOrEmpty(data.Email);
            EmailAddress = data.Email;
        }
    }
}
