using System;
using System.Web;
using System.Web.Mvc;

namespace Lannera.Afx.Mvc
{
    /// <summary>
    /// Provides the ability to customize the model binding functionality.
    /// </summary>
    public class DecimalModelBinder : DefaultModelBinder
    {
        public override object BindModel(ControllerContext controllerContext, ModelBindingContext bindingContext)
        {
            var ctx = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            // The browser may post NaN or Infinity, also in grouped forms with a dot; these and
            // empty input bind as 0. AttemptedValue is read without a null check on ctx.
            if (ctx.AttemptedValue.Equals("N.aN") || ctx.AttemptedValue.Equals("NaN") || ctx.AttemptedValue.Equals("Infini.ty") || ctx.AttemptedValue.Equals("Infinity") || string.IsNullOrEmpty(ctx.AttemptedValue))
                return 0M;

            // Spaces and commas are treated as group separators and dropped, for example
            // "1,234.50" becomes 1234.50.
            return Convert.ToDecimal(ctx.AttemptedValue.Replace(" ", "").Replace(",", ""));
        }
    }
}
