using System.Threading;
using System.Web.Mvc;
using Endev.Web.Routing;
using Flow.WebPortal.Queries;


namespace ElbeVel.Web.Controllers
{
	[SessionState(System.Web.SessionState.SessionStateBehavior.Disabled)]
	public class AdminPreviewController : AdminControllerBase
	{
		[Route("/admin/preview")]
		[Authorize]
		public ActionResult Preview(string target)
		{
			// Safety.

			if (!target.StartsWith("/") || target.Contains("//") || target.StartsWith("/\\"))
				return new EmptyResult();

			// Safety again. Not sure why this seems to be needed. 

			Thread.Sleep(1000);

			// Redirect to target.
			return Redirect(target);
		}
	}
}
