/*
 * Gives an empty sequence of any element type by forwarding to Enumerable.Empty.
 */
using System.Collections.Generic;
using System.Linq;

namespace Endev.Base
{
	public static class Sequences
	{
		public static IEnumerable<T> Empty<T>()
		{
			return Enumerable.Empty<T>();
		}
	}
}
