/*
 * Starts the MVC application. It builds routes from RouteAttribute on controller methods found by
 * reflection. It sets the Database context store to one that uses the request when there is one
 * and a thread store otherwise, and begins and ends the Database around each request. It also
 * keeps a stamp for output caching varied by the custom string "Pages", and SetCacheKey renews
 * that stamp.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;
using Endev.Base;
using Endev.Data.DataContexts;
using Endev.Dynamics;
using Endev.Web.Routing;

namespace ElbeVel.Web
{
	public class MvcApplication : System.Web.HttpApplication
	{
        /// <summary>
        /// Stays empty until Application_Start calls SetCacheKey.
        /// </summary>
        private static string PagesPartialCacheVary = "";
	    public static void RegisterRoutes(RouteCollection routes)
		{
			routes.IgnoreRoute("{resource}.axd/{*pathInfo}");

		    // Keeps concrete types in this assembly whose chain of base types, walked by Navigate,
		    // reaches Controller.
		    var controllers = typeof(MvcApplication).Assembly
                .GetTypes()
                .Where(t => !t.IsAbstract && t.Navigate(b => b.BaseType, false).Any(b => b == typeof (Controller)));

		    foreach (var controller in controllers)
		    {
		        var methods = controller
                    .GetMethods()
                    .Where(m => m.HasAttribute<RouteAttribute>())
                    .Select(m => new {Method = m, Attribute = m.GetAttribute<RouteAttribute>()})
                    .ToArray();

                // Within one controller, paths with fewer '{' placeholders are mapped first. For
                // example, "/tours/top" (0) is mapped before "/tours/{id}" (1), so the literal
                // path wins. The order does not span controllers.
                foreach (var attr in methods.OrderBy(m => m.Attribute.Path.Count(c => c == '{')))
                {
                    // Routes are named Controller.Method, for example ToursController.Index. Two
                    // same-named methods that both carry RouteAttribute would give a duplicate
                    // name, which MapRoute rejects. The leading '/' is trimmed because route URLs
                    // may not start with one.
                    routes.MapRoute(
                        string.Format("{0}.{1}", controller.Name, attr.Method.Name),
                        attr.Attribute.Path.TrimStart('/'),
                        new {
                            controller = controller.Name.Replace("Controller", ""),
                            action = attr.Method.Name
                        }
                    );
                }		        
		    }
		}

        protected void Application_Start()
        {
            ModelMetadataProviders.Current 
                = new DataAnnotationsModelMetadataProvider();
            AreaRegistration.RegisterAllAreas();

            RegisterRoutes(RouteTable.Routes);

            Flow.WebPortal.Core.Database.Store = new RequestOrDefaultContextStore<Flow.WebPortal.Core.Database>();
            SetCacheKey(); 
        }

        protected void Application_BeginRequest(object sender, EventArgs args)
        {
            Flow.WebPortal.Core.Database.Begin();
        }

        protected void Application_EndRequest(object sender, EventArgs args)
        {
            // End runs only when the store holds a context for this request.
            if (Flow.WebPortal.Core.Database.Store.Context != null)
            {
                Flow.WebPortal.Core.Database.End();
            }
        }

        public static void SetCacheKey()
        {
            // Each call yields a new Ticks string, so output cached under "Pages" gets a new vary
            // key and is rebuilt. The "Pages" cache item is then replaced with the current time,
            // with no expiry and NotRemovable priority.
            PagesPartialCacheVary = DateTime.Now.Ticks.ToString();
            HttpContext.Current.Cache.Remove("Pages");
            HttpContext.Current.Cache.Insert("Pages", DateTime.Now, null, DateTime.MaxValue, 
                TimeSpan.Zero, System.Web.Caching.CacheItemPriority.NotRemovable, null);
        }


        // this method is required for cache custom string to work 
        public override string GetVaryByCustomString(HttpContext context, string custom)
        {
            if (custom=="Pages")
            {
                return PagesPartialCacheVary;
            }

            // Any other custom string adds no extra variation.
            return string.Empty;
        }
    }

    /// <summary>
    /// Checks HttpContext.Current on every get and set. Inside a request it uses the request store,
    /// otherwise the thread store. A value set outside a request is therefore not seen inside one.
    /// </summary>
    public class RequestOrDefaultContextStore<TStore>
        : IContextStore<TStore> where TStore : class
    {
        private RequestContextStore<TStore> RequestStore;
        private ThreadContextStore<TStore> ThreadStore;

        public RequestOrDefaultContextStore()
        {
            RequestStore = new RequestContextStore<TStore>();
            ThreadStore = new ThreadContextStore<TStore>();
        }

        public TStore Context
        {
            get
            {
                if (HttpContext.Current == null)
                    return ThreadStore.Context;
                return RequestStore.Context;
            }
            set
            {
                if (HttpContext.Current == null)
                    ThreadStore.Context = value;
                else
                    RequestStore.Context = value;
            }
        }
    }

}
