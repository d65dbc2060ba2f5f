/*
 * Serves as the application class. On start it adds a global error filter, binds decimal and
 * nullable decimal through DecimalModelBinder, and adds a Razor engine that also searches the
 * paths subclasses supply. It then registers areas and routes.
 */
using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;
using System.Web.Routing;

namespace Lannera.Afx.Mvc
{
    public abstract class GlobalViewEngine : HttpApplication
    {
        public abstract string[] AfxAdminVirtualPaths { get; }
        public abstract string[] CustomVirtualPaths { get; }
        public abstract string ExternalRouteIgnores { get; }
        
        protected virtual void Application_Start()
        {
            GlobalFilters.Filters.Add(new HandleErrorAttribute());
            ModelBinders.Binders.Add(typeof(decimal), new DecimalModelBinder());
            ModelBinders.Binders.Add(typeof(decimal?), new DecimalModelBinder());
            // The new engine is added after the engines already registered, so those are searched
            // first.
            ViewEngines.Engines.Add(GetRazorViewEngine());
            
            AreaRegistration.RegisterAllAreas();
            
            RegisterRoutes(RouteTable.Routes);
        }
        
        private RazorViewEngine GetRazorViewEngine()
        {
            RazorViewEngine razorViewEngine = new RazorViewEngine();
            // Union appends the extra location formats after the defaults and drops duplicates.
            razorViewEngine.PartialViewLocationFormats = razorViewEngine.PartialViewLocationFormats.Union(AfxAdminVirtualPaths).Union(CustomVirtualPaths).ToArray();
            razorViewEngine.ViewLocationFormats = razorViewEngine.ViewLocationFormats.Union(AfxAdminVirtualPaths).Union(CustomVirtualPaths).ToArray();
            return razorViewEngine;
        }
        
        public virtual void RegisterRoutes(RouteCollection routes)
        {
            // Ignores favicon.ico or favicon.gif, in any letter case, at any folder depth.
            routes.IgnoreRoute("{*favicon}", new { favicon = @"(.*/)?favicon.([iI][cC][oO]|[gG][iI][fF])(/.*)?" });
            routes.IgnoreRoute("{resource}.axd/{*pathInfo}");
            
            var routeIgnores = this.ExternalRouteIgnores;
            
            if (!string.IsNullOrEmpty(routeIgnores))
            {
                // ExternalRouteIgnores is a comma-separated list. For example, "a/{*p},,b"
                // registers two ignores, because empty entries are skipped and spaces are not
                // trimmed.
                foreach (var ignore in routeIgnores.Split(",".ToCharArray()).Where(s => !string.IsNullOrEmpty(s)))
                {
                    routes.IgnoreRoute(ignore);
                }
            }
        }
    }
}
