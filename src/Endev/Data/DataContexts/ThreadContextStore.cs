/*
 * Keeps the context in a thread-static field, so each thread reads back only the value it set
 * itself.
 */
using System;

namespace Endev.Data.DataContexts
{
	/// <summary>One context per thread.</summary>
	public class ThreadContextStore<T> : IContextStore<T> where T : class
	{
		[ThreadStatic]
		private static T Current;

		public T Context
		{
			get { return Current; }
			set { Current = value; }
		}
	}
}
