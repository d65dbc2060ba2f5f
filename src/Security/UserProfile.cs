/*
 * Gives typed access to the ASP.NET profile of the signed-in user. Each property reads and writes
 * the profile store under its own name through the ProfileBase indexer and casts the result, so
 * the stored value must match the property type. Current reaches the profile of the running
 * request, which needs an HTTP context and a profile configured to use this class.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Web;
using System.Web.Caching;
using System.Web.Profile;
using System.Web.Security;

namespace Lannera.Afx.Security
{
    public class UserProfile : ProfileBase
    {
        public static UserProfile Current
        {
            get
            {
                return (UserProfile)System.Web.HttpContext.Current.Profile;
            }
        }

        /// <summary>
        /// Disallowing anonymous use means these settings are stored only for authenticated users.
        /// </summary>
        [SettingsAllowAnonymous(false)]
        public long UserID
        {
            get { return (long)this["UserID"]; }
            set { this["UserID"] = value; }
        }

        [SettingsAllowAnonymous(false)]
        public string Email
        {
            get { return (string)this["Email"]; }
            set { this["Email"] = value; }
        }

        [SettingsAllowAnonymous(false)]
        public string FirstName
        {
            get { return (string)this["FirstName"]; }
            set { this["FirstName"] = value; }
        }

        [SettingsAllowAnonymous(false)]
        public string LastName
        {
            get { return (string)this["LastName"]; }
            set { this["LastName"] = value; }
        }

        [SettingsAllowAnonymous(false)]
        public string FullName
        {
            get { return (string)this["FullName"]; }
            set { this["FullName"] = value; }
        }

        [SettingsAllowAnonymous(false)]
        public bool IsPasswordExpired
        {
            get { return (bool)this["IsPasswordExpired"]; }
            set { this["IsPasswordExpired"] = value; }
        }

        [SettingsAllowAnonymous(false)]
        public IEnumerable<Securable> Securables
        {
            get { return (IEnumerable<Securable>)this["Securables"]; }
            set { this["Securables"] = value; }
        }

        [SettingsAllowAnonymous(false)]
        public IEnumerable<int> Roles
        {
            get { return (IEnumerable<int>)this["Roles"]; }
            set { this["Roles"] = value; }
        }

        /// <summary>
        /// A NameValueCollection, so one key can hold several values.
        /// </summary>
        [SettingsAllowAnonymous(false)]
        public NameValueCollection Settings
        {
            get { return (NameValueCollection)this["Settings"]; }
            set { this["Settings"] = value; }
        }
        
        [SettingsAllowAnonymous(false)]
        public List<KeyValuePair<long, long>> WorkflowBuddies
        {
            get { return (List<KeyValuePair<long, long>>)this["WorkflowBuddies"]; }
            set { this["WorkflowBuddies"] = value; }
        }

        /// <summary>
        /// Holds public fields rather than properties: one entry per securable ID, with separate
        /// read and edit rights.
        /// </summary>
        public class Securable
        {
            public long SecurableID;
            public bool CanRead;
            public bool CanEdit;
        }
    }
}
