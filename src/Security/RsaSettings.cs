/*
 * Configuration section "rsaSettings" with one required string attribute, key. GetSection reads it
 * from the application configuration and returns null when the section is absent.
 */
using System.Configuration;

namespace Lannera.Afx.Security
{
    public class RsaSettings : ConfigurationSection
    {
        readonly ConfigurationProperty _key =
            new ConfigurationProperty("key", typeof(string), null, ConfigurationPropertyOptions.IsRequired);

        public static RsaSettings GetSection()
        {
            return ConfigurationManager.GetSection("rsaSettings") as RsaSettings;
        }

        [ConfigurationProperty("key", IsRequired = true)]
        public string Key
        {
            get { return (string)this[_key]; }
            set { this[_key] = value; }
        }
    }
}
