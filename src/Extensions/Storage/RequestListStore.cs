/*
 * Keeps a list per request on top of RequestStore. Reading gives an empty sequence until something
 * is added, and Add creates the list on first use and stores it back.
 */
using System.Collections.Generic;
using Endev.Base;

namespace ElbeVel.Web.Extensions.Storage
{
	public class RequestListStore<TItem>
	{
		private readonly RequestStore<List<TItem>> InnerStore;

		public RequestListStore(string key)
		{
			InnerStore = new RequestStore<List<TItem>>(key);
		}

		public IEnumerable<TItem> GetList()
		{
			return InnerStore.GetValue() ?? Sequences.Empty<TItem>();
		}

		public void Add(TItem value)
		{
			var list = InnerStore.GetValue() ?? new List<TItem>();

			list.Add(value);

			InnerStore.SetValue(list);
		}
	}
}
