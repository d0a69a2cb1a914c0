/*
 * Serializes and deserializes JSON with a new JavaScriptSerializer for each call, using its
 * default settings.
 */
using System.Web.Script.Serialization;

namespace Endev.Web
{
	public static class Json
	{
		public static string Serialize(object value)
		{
			return new JavaScriptSerializer().Serialize(value);
		}

		public static T Deserialize<T>(string value)
		{
			return new JavaScriptSerializer().Deserialize<T>(value);
		}
	}
}
