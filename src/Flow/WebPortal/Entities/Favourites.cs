/*
 * Entity classes for mailing-list subscriptions, saved favourite baskets, admin logins and the
 * flat search row. Each entity makes its own Guid ID in its constructor, so a new object has a key
 * before it is added to a context. Collections start empty, so they can be filled before saving.
 */
using System;
using System.Collections.Generic;
using System.Net.Mail;

namespace Flow.WebPortal.Entities
{
	public class Subscription
	{
		public Subscription() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public string Email { get; set; }
		public DateTime TimeSubscribed { get; set; }
		public DateTime? TimeUnsubscribed { get; set; }
	}

	public class Basket
	{
		public Basket() { ID = Guid.NewGuid(); BasketItems = new List<BasketItem>(); }
		public Guid ID { get; set; }
		public string Email { get; set; }
		public DateTime TimeCreated { get; set; }
		public DateTime TimeModified { get; set; }
		/// <summary>
		/// Virtual, so the context can lazy-load the items through a proxy.
		/// </summary>
		public virtual ICollection<BasketItem> BasketItems { get; set; }

		/// <summary>
		/// Mails the basket's address a link to the basket on the site at authority
		/// ("http://host:port"), sent from the address configured for SmtpClient.
		/// </summary>
		public void SendEmail(string authority)
		{
			var message = new MailMessage();
			// A null or malformed Email makes MailAddress throw before anything is sent.
			message.To.Add(new MailAddress(Email));
			message.Subject = "Your favourite tours";
			// The link is authority, then /favourites/, then the basket ID in Guid's default
			// hyphenated form.
			message.Body = string.Format("Your favourite tours can be seen at any time at:\r\n{0}/favourites/{1}", authority, ID);
			// Host, port and sender come from the mail settings in configuration, and sending
			// requires SSL.
			new SmtpClient { EnableSsl = true }.Send(message);
		}
	}

	public class BasketItem
	{
		public BasketItem() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public Guid BasketID { get; set; }
		public Guid TourID { get; set; }
		public virtual Basket Basket { get; set; }
		public virtual Tour Tour { get; set; }
	}

	public class UserLogin
	{
		public UserLogin() { ID = Guid.NewGuid(); }
		public Guid ID { get; set; }
		public string Email { get; set; }
		public string PasswordSalt { get; set; }
		public string PasswordHash { get; set; }
	}

	public class SearchResult
	{
		public Guid ID { get; set; }
		public string Code { get; set; }
		public string DisplayName { get; set; }
		public string Summary { get; set; }
		public decimal Price { get; set; }
		public string DurationText { get; set; }
	}
}
