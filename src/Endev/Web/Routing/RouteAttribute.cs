using System;

namespace Endev.Web.Routing
{
	/// <summary>The URL path of an action; MvcApplication.RegisterRoutes maps every marked method.</summary>
	[AttributeUsage(AttributeTargets.Method, AllowMultiple = false, Inherited = true)]
	public class RouteAttribute : Attribute
	{
		public string Path { get; private set; }

		public RouteAttribute(string path)
		{
			Path = path;
		}
	}
}
