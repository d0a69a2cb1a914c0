/*
 * Logs unhandled request exceptions and sends the browser to the error page with a short reference
 * the user can quote. HttpModuleBase reads Server, Request and Response from the current
 * HttpContext, so they are valid only during a request. ErrorModule subscribes OnError to the
 * application's Error event in Init.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Web;

namespace ElbeVel.Web.Extensions.HttpModules
{
	public abstract class HttpModuleBase : IHttpModule
	{
		public HttpServerUtility Server
		{
			get { return HttpContext.Current.Server; }
		}

		public HttpRequest Request
		{
			get { return HttpContext.Current.Request; }
		}

		public HttpResponse Response
		{
			get { return HttpContext.Current.Response; }
		}

		public abstract void Init(HttpApplication application);

		public virtual void Dispose()
		{
		}
	}

	public class ErrorModule : HttpModuleBase
	{
		private static readonly log4net.ILog Log = log4net.LogManager.GetLogger(System.Reflection.MethodBase.GetCurrentMethod().DeclaringType);

		public override void Init(HttpApplication application)
		{
			log4net.Config.XmlConfigurator.Configure();
			application.Error += OnError;
		}

		private void OnError(object sender, EventArgs args)
		{
			Exception ex = Server.GetLastError();
			// Unwraps the wrapper ASP.NET adds around page exceptions, so the log shows the real
			// cause.
			if (ex is HttpUnhandledException && ex.InnerException != null)
				ex = ex.InnerException;

			// Local requests keep the error uncleared, so the default error page shows.
			if (Request.Url.Host.ToLowerInvariant() == "localhost")
				return;

			string reference = GetReferenceNumber();

			string data = "";
			foreach (string s in Request.Params.AllKeys)
			{
				// Keys starting with "ALL" are skipped because they repeat every server variable; form
				// fields and cookies, with the Cookie header, are left out as they can hold passwords
				// and sign-in tickets.
				if (!s.StartsWith("ALL") && s != "HTTP_COOKIE" && !Request.Form.AllKeys.Contains(s) && !Request.Cookies.AllKeys.Contains(s))
					data += s + ":" + Request.Params[s] + "\r\n";
			}

			HttpException hx = ex as HttpException;
			// Not-found errors are not logged but are still redirected.
			if (hx == null || hx.GetHttpCode() != 404)
			{
				Log.ErrorFormat(
					"An error occured while processing a request. (ref #{0})\r\nRawUrl: {1}\r\nData:\r\n{2}\r\nException: {3}\r\n",
					reference, Request.RawUrl, data, ex
				);
			}

			// There is no redirect when the URL already contains "Error", so a failure on the
			// error page cannot redirect to itself again and again.
			if (!Request.RawUrl.Contains("Error"))
			{
				if (hx != null)
				{
					ShowHttpException(hx, reference);
				}
				else
				{
					ShowGenericException(reference);
				}
			}

			Server.ClearError();
		}

		private void ShowGenericException(string reference)
		{
			Response.Redirect(string.Format("~/Error?Reference={0}", reference), false);
		}

		private void ShowHttpException(HttpException ex, string reference)
		{
			Response.Redirect(string.Format("~/Error?Code={0}&Message={1}&Reference={2}", ex.GetHttpCode(), Server.UrlEncode(ex.Message), reference), false);
		}

		public static string GetReferenceNumber()
		{
			// The format is hundredths of a second, then seconds, then minutes: 10:07:45.38 gives
			// "384507".
			return DateTime.Now.ToString("ffssmm");
		}
	}
}
