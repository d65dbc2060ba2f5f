using System;
using System.Linq;
using System.Web;
using System.Web.Mvc;

using Lannera.Afx.ComponentModel;

namespace Lannera.Afx.Mvc
{
	/// <summary>
	/// Writes its Data as JSON using the stored serializer options instead of the framework
	/// serializer. The options default to JsonSerializerOptions.All, and GET requests are refused.
	/// </summary>
	public class JsonResultEx : JsonResult
	{
		private readonly JsonSerializerOptions _options;

		public JsonResultEx()
			: this(JsonSerializerOptions.All)
		{
		}

		public JsonResultEx(JsonSerializerOptions options)
		{
			_options = options;
			this.JsonRequestBehavior = JsonRequestBehavior.DenyGet;
		}

		public override void ExecuteResult(ControllerContext context)
		{
			if (context == null)
			{
				throw new ArgumentNullException("context");
			}
			// Any GET is rejected while the behavior is DenyGet, the value the constructor sets.
			if (this.JsonRequestBehavior == JsonRequestBehavior.DenyGet && string.Equals(context.HttpContext.Request.HttpMethod, "GET", StringComparison.OrdinalIgnoreCase))
			{
				throw new InvalidOperationException("MvcResources.JsonRequest_GetNotAllowed");
			}
			HttpResponseBase response = context.HttpContext.Response;
			response.ContentType = !string.IsNullOrEmpty(this.ContentType) ? this.ContentType : "application/json";
			if (this.ContentEncoding != null)
			{
				response.ContentEncoding = this.ContentEncoding;
			}
			// Null Data writes an empty body, but the content type is still set.
			if (this.Data != null)
			{
				response.Write(this.Data.ToJson(_options));
			}
		}
	}
}
