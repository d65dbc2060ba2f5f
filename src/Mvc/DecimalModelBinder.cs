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
            var valueResult = bindingContext.ValueProvider.GetValue(bindingContext.ModelName);
            // No value or an empty one binds as null for a nullable decimal and as 0 otherwise.
            if (valueResult == null || string.IsNullOrEmpty(valueResult.AttemptedValue))
                return Nullable.GetUnderlyingType(bindingContext.ModelType) != null ? (object)null : 0M;

            // The browser may post NaN or Infinity, also in grouped forms with a dot; these bind as 0.
            if (valueResult.AttemptedValue.Equals("N.aN") || valueResult.AttemptedValue.Equals("NaN") || valueResult.AttemptedValue.Equals("Infini.ty") || valueResult.AttemptedValue.Equals("Infinity"))
                return 0M;

            // Spaces and the culture's group separators are dropped, for example "1,234.50"
            // becomes 1234.50 where commas group; text that is no number is a model error.
            try
            {
                return Convert.ToDecimal(valueResult.AttemptedValue.Replace(" ", "").Replace(CultureInfo.CurrentCulture.NumberFormat.NumberGroupSeparator, ""));
            }
            catch (FormatException e)
            {
                bindingContext.ModelState.SetModelValue(bindingContext.ModelName, valueResult);
                bindingContext.ModelState.AddModelError(bindingContext.ModelName, e);
                return null;
            }
        }
    }
}
