/*
 * Spells 0 to 9 as capitalised English words; any other value, negatives included, comes back in
 * digits, so 12 gives "12".
 */
namespace ElbeVel.Web.Extensions.UI
{
	public static class NumberExtensions
	{
		private static readonly string[] Words =
		{
			"Zero", "One", "Two", "Three", "Four", "Five", "Six", "Seven", "Eight", "Nine"
		};

		public static string ToWord(this int value)
		{
			if (value < 0 || value > 9)
				return value.ToString();

			return Words[value];
		}
	}
}
