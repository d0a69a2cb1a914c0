using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Endev.Base
{
	public static class Extensions
	{
		/// <summary>Runs the action on every item at once and returns the source.</summary>
		public static IEnumerable<T> ForEach<T>(this IEnumerable<T> source, Action<T> action)
		{
			foreach (var item in source)
				action(item);
			return source;
		}

		public static string Join(this IEnumerable<string> source, string separator)
		{
			return string.Join(separator, source);
		}

		/// <summary>Follows next from start until it gives null.</summary>
		public static IEnumerable<T> Navigate<T>(this T start, Func<T, T> next, bool includeStart) where T : class
		{
			for (var item = includeStart ? start : next(start); item != null; item = next(item))
				yield return item;
		}

		/// <summary>"TimeModified" gives "Time Modified", "TourID" gives "Tour ID".</summary>
		public static string FromPascalCase(this string value)
		{
			return value == null ? null : Regex.Replace(value, "(?<=[a-z0-9])(?=[A-Z])|(?<=[A-Z])(?=[A-Z][a-z])", " ");
		}

		public static bool IsContent(this string value)
		{
			return !string.IsNullOrWhiteSpace(value);
		}

		public static bool HasAttribute<T>(this MemberInfo member) where T : Attribute
		{
			return member.IsDefined(typeof(T), true);
		}

		public static T GetAttribute<T>(this MemberInfo member) where T : Attribute
		{
			return member.GetCustomAttributes(typeof(T), true).OfType<T>().FirstOrDefault();
		}
	}
}
