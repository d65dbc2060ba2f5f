/*
 * Sets the example site's view locations, the route-ignore text and its default route, under which
 * a bare URL goes to Products/Index.
 */
using System.Web.Mvc;
using System.Web.Routing;
using Lannera.Afx.Mvc;

namespace Lannera.Afx.Example
{
    public class Global : GlobalViewEngine
    {
        public override string[] AfxAdminVirtualPaths
        {
            get { return new[] { "~/Views/Admin/{1}/{0}.cshtml" }; }
        }

        public override string[] CustomVirtualPaths
        {
            get { return new[] { "~/Views/Custom/{0}.cshtml" }; }
        }

        public override string ExternalRouteIgnores
        {
            get { return "robots.txt"; }
        }

        public override void RegisterRoutes(RouteCollection routes)
        {
            // The base routes are added first, so they are matched before the catch-all Default
            // route.
            base.RegisterRoutes(routes);
            routes.MapRoute("Default", "{controller}/{action}/{id}", new { controller = "Products", action = "Index", id = UrlParameter.Optional });
        }
    }
}
