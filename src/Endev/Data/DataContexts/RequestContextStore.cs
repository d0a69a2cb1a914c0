using System.Web;

namespace Endev.Data.DataContexts
{
	/// <summary>One context per HTTP request, kept in HttpContext.Current.Items under a key per type.</summary>
	public class RequestContextStore<T> : IContextStore<T> where T : class
	{
		private static readonly string Key = typeof(RequestContextStore<T>).FullName;

		public T Context
		{
			get { return (T)HttpContext.Current.Items[Key]; }
			set { HttpContext.Current.Items[Key] = value; }
		}
	}
}
