/*
 * Supplies MVC base controllers that require authorization, expose the typed user profile and emit
 * JSON through JsonResultEx; the generic variant also keeps an injected database object.
 */
using System.Web;
using System.Web.Mvc;

using Lannera.Afx.Security;

namespace Lannera.Afx.Mvc
{
    /// <summary>
    /// Extends the System.Web.Mvc.Controller class adding a database context.
    /// </summary>
    [Authorize]
    public abstract class Controller<TDatabase> : ControllerBase
        where TDatabase : class
    {
        protected Controller(TDatabase database)
        {
            this.Database = database;
        }

        protected TDatabase Database { get; private set; }
    }

    /// <summary>
    /// Extends the System.Web.Mvc.Controller class adding the user profile and Json result.
    /// </summary>
    [Authorize]
    public abstract class ControllerBase : Controller
    {
        /// <summary>
        /// Profile is hidden rather than overridden, so only code typed as this class sees the
        /// UserProfile cast.
        /// </summary>
        public new UserProfile Profile
        {
            get
            {
                return (UserProfile)base.Profile;
            }
        }

        protected new JsonResult Json(object data)
        {
            return new JsonResultEx { Data = data };
        }

        protected new JsonResult Json(object data, JsonSerializerOptions options)
        {
            return new JsonResultEx(options) { Data = data };
        }

        protected void SetCurrentPage(dynamic page)
        {
            // ViewData.Add throws if CurrentPage is already set, so call this once per request.
            ViewData.Add("CurrentPage", page);
        }
    }
}
