/*
 * Turns each item of DataSource into one CSV line, after a header line of property names. The same
 * property array drives both the header and every row, so the columns always line up.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;

namespace Endev.Data
{
	/// <summary>Writes DataSource as RFC 4180 CSV: a header of T's public property names, then one line a row.</summary>
	public class CsvWriter<T>
	{
		public IEnumerable<T> DataSource { get; set; }

		public void WriteCsv(TextWriter writer)
		{
			// Only readable, non-indexed public instance properties become columns. Reflection
			// does not promise an order, so the column order is whatever GetProperties returns.
			var properties = typeof(T).GetProperties(BindingFlags.Public | BindingFlags.Instance).Where(p => p.CanRead && p.GetIndexParameters().Length == 0).ToArray();
			WriteLine(writer, properties.Select(p => p.Name));
			// A null DataSource writes only the header.
			foreach (var item in DataSource ?? Enumerable.Empty<T>())
				WriteLine(writer, properties.Select(p => p.GetValue(item, null)).Select(v => v == null ? "" : v.ToString()));
			writer.Flush();
		}

		private static void WriteLine(TextWriter writer, IEnumerable<string> values)
		{
			writer.Write(string.Join(",", values.Select(Quote)) + "\r\n");
		}

		private static string Quote(string value)
		{
			// Only a field holding a comma, quote, CR or LF is quoted, and its inner quotes are
			// doubled, so a"b is written as "a""b".
			return value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0 ? value : "\"" + value.Replace("\"", "\"\"") + "\"";
		}
	}
}
