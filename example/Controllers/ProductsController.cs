/*
 * Administrator-only products page built on the Afx ControllerBase. Index sets the page name and
 * the row limit, and Save writes a posted product through the ExampleDatabase that the constructor
 * creates. It overrides the GetDataList, GetById and GetLookups hooks, and keeps the lookup lists
 * in a CacheContext that ClearCache empties in part or in whole.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Lannera.Afx.Admin;
using Lannera.Afx.Collections;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Example.Models;
using Lannera.Afx.ViewModels;

namespace Lannera.Afx.Example.Controllers
{
    [Authorize(Roles = "Administrators")]
    public class ProductsController : ControllerBase<ExampleDatabase>
    {
        private readonly CacheContext _cache = new CacheContext();

        public ProductsController()
            : base(new ExampleDatabase())
        {
        }

        public ActionResult Index()
        {
            SetCurrentPage("Products");
            RowLimit = 10;
            return View();
        }

        [HttpPost]
        public ActionResult Save(Product product)
        {
            // An invalid product is skipped without a message, and either way the browser is sent
            // back to Index.
            if (ModelState.IsValid)
                Database.Save(product);
            return RedirectToAction("Index");
        }

        public override IEnumerable<dynamic> GetDataList(Dictionary<string, object> args)
        {
            return Database.Get<Product>(orderBy: q => q.OrderBy(p => p.ProductID));
        }

        public override dynamic GetById(dynamic id)
        {
            // The id arrives untyped, so "7" and 7 both give 7, while text such as "abc" throws.
            return Database.GetByID<Product>(Convert.ToInt32(id));
        }

        public override dynamic GetLookups()
        {
            var lookups = _cache.Get("Lookups");
            if (lookups == null)
            {
                lookups = new[]
                {
                    new LookupList("Booleans", new BooleanCollection()),
                    new LookupList("Days", new DayCollection()),
                    new LookupList("Months", new MonthCollection()),
                    new LookupList("Years", new YearCollection())
                };
                // The lists are cached under "Lookups", with 10 as the last argument, so later
                // calls reuse them until that entry goes or ClearCache removes it.
                _cache.Set("Lookups", lookups, 10);
            }

            return lookups;
        }

        [HttpPost]
        public override dynamic ClearCache(string dataSourceName)
        {
            // A null or empty name clears every entry, while a name such as "Lookups" removes only
            // that one.
            if (string.IsNullOrEmpty(dataSourceName))
                _cache.Clear();
            else
                _cache.Remove(dataSourceName);

            return Json(new { success = true });
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Database.Dispose();

            base.Dispose(disposing);
        }
    }
}
