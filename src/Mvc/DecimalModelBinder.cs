using System;
using System.Globalization;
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
            // No value or an empty one binds as null for a nullable decimal and as 0 otherwise.
            if (ctx == null || string.IsNullOrEmpty(ctx.AttemptedValue))
                return Nullable.GetUnderlyingType(bindingContext.ModelType) != null ? (object)null : 0M;

            // The browser may post NaN or Infinity, also in grouped forms with a dot; these bind as 0.
            if (ctx.AttemptedValue.Equals("N.aN") || ctx.AttemptedValue.Equals("NaN") || ctx.AttemptedValue.Equals("Infini.ty") || ctx.AttemptedValue.Equals("Infinity"))
                return 0M;

            // Spaces and the culture's group separators are dropped, for example "1,234.50"
            // becomes 1234.50 where commas group; text that is no number is a model error.
            try
            {
                return Convert.ToDecimal(ctx.AttemptedValue.Replace(" ", "").Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, ""));
            }
            catch (FormatException e)
            {
                bindingContext.ModelState.SetModelValue(bindingContext.ModelName, ctx);
                bindingContext.ModelState.AddModelError(bindingContext.ModelName, e);
                return null;
            }
        }
    }
}
