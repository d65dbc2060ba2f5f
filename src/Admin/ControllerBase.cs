/*
 * Provides an authorized admin base controller that turns a concrete controller's data list into a
 * paged console view model or a paged JSON reply. View and GetList both call GetControllerData,
 * which records any posted page number and then asks the concrete controller for the full list
 * through IAdminController. Paginate then cuts out one page using PageNumber and RowLimit. Those
 * two properties share the _pageNumber and _rowLimit fields with the request form, and each getter
 * re-reads the form whenever it has any keys.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Lannera.Afx.ComponentModel;
using Lannera.Afx.Mvc;
using Lannera.Afx.ViewModels;

namespace Lannera.Afx.Admin
{
    [Authorize]
    public abstract class ControllerBase<TDatabase> : Lannera.Afx.Mvc.ControllerBase, IAdminController where TDatabase : class
    {
        /// <summary>
        /// A value of -1 means no page number is stored yet; PageNumber only returns a stored value
        /// above zero, so 0 and -1 both read as null.
        /// </summary>
        private int _pageNumber = -1;
        private int _rowLimit = -1;

        protected ControllerBase(TDatabase database)
        {
            this.Database = database;
        }

        /// <summary>
        /// The console model is built only when the action passes none; a model the action supplies
        /// is rendered as is.
        /// </summary>
        protected override ViewResult View(string viewName, string masterName, object model)
        {
            IAdminController controller = (IAdminController)ControllerContext.Controller;
            var controllerName = (string)ControllerContext.RouteData.Values["controller"];

            if (model == null)
            {
                var dataList = GetControllerData();

                model = new ConsoleViewModelBase
                {
                    Profile = this.Profile,
                    ControllerName = controllerName,
                    DataList = Paginate(dataList),
                    Lookups = controller.GetLookups(),
                    DefaultModel = model,
                    PageNumber = PageNumber,
                    DataListCount = dataList == null ? 0 : dataList.Count()
                };
            }

            return base.View(viewName, masterName, model);
        }

        /// <summary>
        /// Pages are zero-based: with RowLimit 10 and PageNumber 2, rows 20 through 29 are kept. A
        /// missing or non-positive row limit returns the list unchanged, and a missing or negative
        /// page number means page 0.
        /// </summary>
        private dynamic Paginate(IEnumerable<dynamic> list)
        {
            if (list == null) return list;
            int? rowLimit = RowLimit;
            int? pageNumber = PageNumber;

            if (rowLimit.HasValue && rowLimit.Value > 0)
            {
                List<dynamic> dataList = new List<dynamic>();
                int pageNumberInt = pageNumber.HasValue && pageNumber.Value > 0 ? pageNumber.Value : 0;
                int lowerBound = pageNumberInt * rowLimit.Value;
                int upperBound = pageNumberInt * rowLimit.Value + rowLimit.Value;
                int rowNumber = 0;

                foreach (dynamic r in list)
                {
                    if (lowerBound <= rowNumber && rowNumber < upperBound)
                    {
                        dataList.Add(r);
                    }

                    rowNumber++;
                }

                return dataList;
            }

            return list;
        }

        public IEnumerable<dynamic> GetControllerData()
        {
            ValueProviderCollection valueCollection = (ValueProviderCollection)ValueProvider;

            // Any failure is swallowed and leaves _pageNumber as it was, such as a provider with
            // no pageNumber entry or a value that is not an int.
            try
            {
                int? pageNumberValue = null;

                // Only dictionary-backed providers are read; if several hold pageNumber, the last
                // one wins.
                foreach (var pageNumber in valueCollection.Where(provider => provider.GetType().Name.Contains("Dictionary")).Select(
                    provider => ((DictionaryValueProvider<object>)provider).GetValue("pageNumber").RawValue))
                {
                    pageNumberValue = (int?)pageNumber;
                }

                if (pageNumberValue.HasValue)
                {
                    _pageNumber = pageNumberValue.Value;
                }
            }
            catch
            {
            }

            // The concrete controller always receives an empty argument dictionary here.
            return ((IAdminController)ControllerContext.Controller).GetDataList(new Dictionary<string, object>());
        }

        protected TDatabase Database { get; private set; }

        /// <summary>
        /// Gets the number of the page to render.
        /// </summary>
        public int? PageNumber
        {
            // TryParse writes into the field even when it fails. If the form has any keys but no
            // parseable pageNumber, the field becomes 0 and the getter returns null, replacing any
            // value stored earlier.
            get
            {
                if (
                    ((Request.Form.AllKeys.Length > 0) && 
                    (int.TryParse(Request.Form["pageNumber"], out _pageNumber))) || 
                    (_pageNumber > 0))
                    return _pageNumber;
                else
                    return null;
            }
        }

        /// <summary>
        /// Gets or sets the number of rows in the grid to limit the results.
        /// </summary>
        public int? RowLimit
        {
            get
            {
                // The form key rowlimit is read the same way, so a posted value overrides one
                // stored through the setter.
                if (((Request.Form.AllKeys.Length > 0) && (int.TryParse(Request.Form["rowlimit"], out _rowLimit))) || (_rowLimit > 0))
                    return _rowLimit;
                else
                    return null;
            }
            set
            {
                // A null assignment is ignored and keeps the previous limit.
                if (value.HasValue)
                    _rowLimit = value.Value;
            }
        }

        [HttpPost]
        public JsonResult GetList()
        {
            // This call runs before the try, so errors raised while fetching the list do not
            // become a JSON failure reply.
            IEnumerable<dynamic> dataList = GetControllerData();

            try
            {
                bool success = true;
                // With 45 rows and RowLimit 10, totalCount is 45 and data holds at most 10 items.
                int totalCount = dataList.Count();
                return Json(new { success, totalCount, data = (IEnumerable<dynamic>)Paginate(dataList) });
            }
            catch (Exception err)
            {
                // When the lower-cased message mentions an inner exception, the inner exception's
                // message is sent instead.
                return Json(new { success = false, message = err.Message.ToLower().IndexOf("inner ex") != -1 ? err.InnerException.Message : err.Message });
            }
        }

        [HttpPost]
        public JsonResult Get(string id)
        {
            IAdminController controller = (IAdminController)ControllerContext.Controller;
            // The reply goes through the base class's JsonResultEx, which refuses GET requests.
            return Json(controller.GetById(id));
        }

        public abstract IEnumerable<dynamic> GetDataList(Dictionary<string, object> args);

        public abstract dynamic GetById(dynamic id);

        public abstract dynamic GetLookups();

        public abstract dynamic ClearCache(string dataSourceName);
    }
}
