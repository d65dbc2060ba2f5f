/*
 * Configuration section "formsAuthSettings" with a single boolean, enabled, that defaults to true.
 * GetSection resolves it for the current request's path, so location-specific settings apply, and
 * returns null if the section is absent.
 */
using System.Configuration;
using System.Web;
using System.Web.Configuration;

namespace Lannera.Afx.Security
{
    public class FormsAuthSettings : ConfigurationSection
    {
        public static FormsAuthSettings GetSection(HttpContext httpContext)
        {
            return WebConfigurationManager.GetSection("formsAuthSettings", httpContext.Request.Path) as FormsAuthSettings;
        }

        readonly ConfigurationProperty _enabled =
            new ConfigurationProperty("enabled", typeof(bool), true);

        [ConfigurationProperty("enabled", DefaultValue = true)]
        public bool IsEnabled
        {
            get { return (bool)this[_enabled]; }
            set { this[_enabled] = value; }
        }
    }
}
