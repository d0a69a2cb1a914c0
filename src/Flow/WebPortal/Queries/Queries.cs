/*
 * Query helpers keyed by entity ID, plus the admin login check. ById builds its predicate as an
 * expression tree, so any entity type with a Guid property named ID can be looked up and the
 * comparison is translated to SQL. Each per-type Queries class forwards to it. Validate loads the
 * login by email and compares the hashes in memory.
 */
using System;
using System.Linq;
using System.Linq.Expressions;
using System.Security.Cryptography;
using System.Text;
using Flow.WebPortal.Entities;

namespace Flow.WebPortal.Queries
{
	public static class QueryExtensions
	{
		/// <summary>
		/// The entity whose ID property equals id, or null.
		/// </summary>
		public static T ById<T>(this IQueryable<T> source, Guid id) where T : class
		{
			// Taking the body of a lambda that captures id puts the value into the tree the same
			// way a written lambda would.
			Expression<Func<Guid>> key = () => id;
			var item = Expression.Parameter(typeof(T), "item");
			// A type with no property named ID throws when the tree is built, and no match returns
			// null.
			return source.FirstOrDefault(Expression.Lambda<Func<T, bool>>(Expression.Equal(Expression.Property(item, "ID"), key.Body), item));
		}
	}

	public static class CmsSnippetQueries
	{
		public static CmsSnippet ById(IQueryable<CmsSnippet> set, Guid id) { return set.ById(id); }
	}

	public static class CmsPageQueries
	{
		public static CmsPage ById(IQueryable<CmsPage> set, Guid id) { return set.ById(id); }
	}

	public static class CmsSectionQueries
	{
		public static CmsSection ById(IQueryable<CmsSection> set, Guid id) { return set.ById(id); }
	}

	public static class FileUploadQueries
	{
		public static FileUpload ById(IQueryable<FileUpload> set, Guid id) { return set.ById(id); }
	}

	public static class SubscriptionQueries
	{
		public static Subscription ById(IQueryable<Subscription> set, Guid id) { return set.ById(id); }
	}

	public static class UserLoginQueries
	{
		public static UserLogin ById(IQueryable<UserLogin> set, Guid id) { return set.ById(id); }

		/// <summary>
		/// The login with this email whose stored hash matches the password, or null.
		/// </summary>
		public static UserLogin Validate(IQueryable<UserLogin> set, string email, string password)
		{
			// Only the first login with that email is checked.
			var user = set.FirstOrDefault(u => u.Email == email);
			return user != null && user.PasswordHash == Hash(user.PasswordSalt, password) ? user : null;
		}

		// Lower-case hex SHA-256 of the salt followed by the password.
		private static string Hash(string salt, string password)
		{
			using (var sha = SHA256.Create())
				return string.Concat(sha.ComputeHash(Encoding.UTF8.GetBytes(salt + password)).Select(b => b.ToString("x2")));
		}
	}
}
