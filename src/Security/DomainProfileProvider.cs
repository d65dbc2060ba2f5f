/*
 * Supplies ASP.NET profile property values for a user by running a SQL Server stored procedure and
 * copying the first returned row into the requested properties. Initialize must run first, because
 * it stores the connection string that each load uses to open a new connection. GetPropertyValues
 * creates one value per requested property and fixes its serialization mode. Only when the context
 * names a user does GetProfileForUser query the database, matching result columns to properties by
 * name. Four known columns hold XML that is turned into typed collections, and other columns are
 * copied as returned. SQL errors are either rethrown unchanged or logged and replaced with a
 * generic ProviderException.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Configuration.Provider;
using System.Data;
using System.Linq;
using System.Web;
using System.Web.Profile;
using Lannera.Afx.Diagnostics;
using System.Xml.Linq;
using System.Data.SqlClient;

namespace Lannera.Afx.Security
{
    public class DomainProfileProvider : ProfileProvider
    {
        /// <summary>
        /// Provider name used when Initialize is called with an empty name.
        /// </summary>
        private const string EventSource = "DomainProfileProvider";
        /// <summary>
        /// Message that replaces the SQL error text when errors are written to the event log.
        /// </summary>
        private const string ExceptionMessage = "An exception occurred. Please check the Event Log.";
        /// <summary>
        /// Name of the stored procedure that returns a user's profile row.
        /// </summary>
        private const string PrGetProfileForUser = "Security.Pr_GetProfileForUser";

        /// <summary>
        /// When true, a SqlException during loading is logged and surfaced as a ProviderException
        /// with the generic message; when false the original exception is rethrown. Initialize does
        /// not set it, so it stays false unless assigned directly.
        /// </summary>
        public bool WriteExceptionsToEventLog { get; set; }

        /// <summary>
        /// Comes from configuration or from the application's virtual path; it is not passed to the
        /// stored procedure when profiles are loaded.
        /// </summary>
        public override string ApplicationName { get; set; }

        /// <summary>
        /// Looked up by the configured connectionStringName; _connectionString keeps its text for
        /// the SqlConnection opened on each load.
        /// </summary>
        ConnectionStringSettings _connectionStringSettings;
        string _connectionString;


        public override void Initialize(string name, System.Collections.Specialized.NameValueCollection config)
        {
            if (config == null) throw new ArgumentNullException("config");

            // An empty name falls back to the EventSource constant before base.Initialize receives
            // it.
            if (name.Length == 0) name = EventSource;

            // A missing or empty description is replaced before base.Initialize, which reads the
            // description entry from config.
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Simple domain profile provider");
            }

            base.Initialize(name, config);

            // A missing or whitespace-only applicationName falls back to the hosting environment's
            // virtual path, for example "/" for a site root.
            if ((config["applicationName"] == null) || (config["applicationName"].Trim() == ""))
                this.ApplicationName = System.Web.Hosting.HostingEnvironment.ApplicationVirtualPath;
            else
                this.ApplicationName = config["applicationName"];

            // An unknown name yields null here, which the next check turns into a
            // ProviderException, just as it does for a blank connection string.
            _connectionStringSettings = ConfigurationManager.ConnectionStrings[config["connectionStringName"]];

            if (_connectionStringSettings == null || _connectionStringSettings.ConnectionString.Trim() == "")
                throw new ProviderException("Connection string cannot be blank.");

            _connectionString = _connectionStringSettings.ConnectionString;
        }

        public override SettingsPropertyValueCollection
            GetPropertyValues(SettingsContext context, SettingsPropertyCollection properties)
        {
            // The serializeAs attribute is ignored in this provider implementation.

            var values = new SettingsPropertyValueCollection();

            // With no properties requested, the empty collection is returned and the database is
            // never queried.
            if (properties.Count < 1)
                return values;

            // The user name comes from the settings context; a null or empty name skips the
            // database and leaves every value unloaded.
            var username = (string)context["UserName"];

            foreach (SettingsProperty setting in properties)
            {
                // ProviderSpecific is resolved to a concrete mode: primitives and strings become
                // String, and anything else becomes Xml. For example, an int is serialized as
                // String while a List of int becomes Xml. The mode is written back onto the
                // SettingsProperty object itself.
                if (setting.SerializeAs == SettingsSerializeAs.ProviderSpecific)
                {
                    if (setting.PropertyType.IsPrimitive || setting.PropertyType == typeof(string))
                        setting.SerializeAs = SettingsSerializeAs.String;
                    else
                        setting.SerializeAs = SettingsSerializeAs.Xml;
                }

                // Every requested property gets an entry even when the database has no matching
                // column, so callers can always index the result by property name.
                values.Add(new SettingsPropertyValue(setting));
            }

            if (!string.IsNullOrEmpty(username))
            {
                // Fills the entries in place; properties without a matching column keep their
                // unloaded state.
                GetProfileForUser(username, values);
            }

            return values;
        }

        private void GetProfileForUser(string userName, SettingsPropertyValueCollection properties)
        {
            try
            {
                // A new connection per call; the using blocks and CommandBehavior.CloseConnection
                // release it when the reader is done or an exception escapes.
                using (var connection = new SqlConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = PrGetProfileForUser;
                        cmd.Parameters.AddWithValue("@UserName", userName);
                        // The authentication mode from DomainAuthenticationProvider is sent as the
                        // text of its ToString(), alongside the user name.
                        cmd.Parameters.AddWithValue("@AuthMode", DomainAuthenticationProvider.AuthenticationMode.ToString());
                        cmd.Connection.Open();


                        //CommandBehavior.CloseConnection will close the connection once the reader has been closed
                        using (var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
                        {
                            // Only the first row is read; any further rows are ignored.
                            if (reader.Read())
                            {
                                // Columns are matched to profile properties by name. A column with
                                // no property of the same name is skipped, and a property with no
                                // column is left untouched.
                                for (var i = 0; i < reader.FieldCount; i++)
                                {
                                    var name = reader.GetName(i);

                                    var currentValue = properties[name];

                                    if (currentValue != null)
                                    {
                                        // A NULL column becomes the default of the column's CLR
                                        // type: 0 for an int column, false for a bit column, and
                                        // null for a string column.
                                        if (Convert.IsDBNull(reader[i]))
                                        {
                                            Type type = reader.GetFieldType(i);
                                            if (type != null)
                                            {
                                                currentValue.PropertyValue = type.IsValueType
                                                    ? Activator.CreateInstance(type)
                                                    : null;
                                            }
                                        }
                                        else
                                        {
                                            // Each child element of the Settings XML supplies a
                                            // key from its first child node and a value from its
                                            // last. For example, an item whose first child has the
                                            // text theme and whose last has dark yields
                                            // theme=dark. NameValueCollection.Add keeps repeated
                                            // keys and joins their values with commas.
                                            if (name == "Settings")
                                            {
                                                var nvc = new System.Collections.Specialized.NameValueCollection();
                                                foreach (var ele in XElement.Parse(reader[i].ToString()).Elements())
                                                {
                                                    XElement first = ele.FirstNode as XElement;
                                                    XElement last = ele.LastNode as XElement;
                                                    nvc.Add(first.Value, last.Value);
                                                }
                                                currentValue.PropertyValue = nvc;
                                            }
                                            else if (name == "WorkflowBuddies")
                                            {
                                                // Same first-child/last-child layout as Settings,
                                                // with both parts converted to long; an item with
                                                // children 5 and 9 becomes the pair (5, 9).
                                                var buddies = new List<KeyValuePair<long, long>>();
                                                foreach (var ele in XElement.Parse(reader[i].ToString()).Elements())
                                                {
                                                    XElement first = ele.FirstNode as XElement;
                                                    XElement last = ele.LastNode as XElement;
                                                    buddies.Add(new KeyValuePair<long, long>(Convert.ToInt64(first.Value), Convert.ToInt64(last.Value)));
                                                }
                                                currentValue.PropertyValue = buddies;
                                            }
                                            else if (name == "Securables")
                                            {
                                                // The XML is parsed now, but the projection is
                                                // deferred: Securable objects are created on each
                                                // enumeration, so separate enumerations yield
                                                // separate instances. CanRead and CanEdit are true
                                                // only when the element text is exactly "1". A
                                                // missing SecurableID, CanRead or CanEdit element
                                                // fails at enumeration time, not here.
                                                currentValue.PropertyValue =
                                                    from secElem in XElement.Parse(reader[i].ToString()).Elements()
                                                    let secID = secElem.Element("SecurableID").Value
                                                    let canRead = secElem.Element("CanRead").Value
                                                    let canEdit = secElem.Element("CanEdit").Value
                                                    select new UserProfile.Securable { SecurableID = long.Parse(secID), CanRead = canRead == "1", CanEdit = canEdit == "1" };
                                            }
                                            else if (name == "Roles")
                                            {
                                                // Parsed eagerly into an int array from the text of
                                                // each child element, so children 3 and 7 give [3,
                                                // 7]; non-numeric text throws FormatException here.
                                                currentValue.PropertyValue =
                                                    XElement.Parse(reader[i].ToString()).Elements()
                                                    .Select(x => int.Parse(x.Value))
                                                    .ToArray();
                                            }
                                            else
                                            {
                                                // Any other column is stored as the raw reader
                                                // value, with no conversion to the property's
                                                // declared type.
                                                currentValue.PropertyValue = reader[i];
                                            }
                                        }
                                        // Assigning PropertyValue flags the value as dirty, so
                                        // clearing IsDirty keeps a freshly loaded value from
                                        // counting as a change. Deserialized marks the value as
                                        // already loaded, so it is not rebuilt from a serialized
                                        // form.
                                        currentValue.IsDirty = false;
                                        currentValue.Deserialized = true;
                                    }
                                }
                            }
                            else
                            {
                                // With no row, the result set's column list is still readable, so
                                // each matched property is reset to its column type's default,
                                // just as for a NULL value.
                                for (var i = 0; i < reader.FieldCount; i++)
                                {
                                    var name = reader.GetName(i);

                                    var currentValue = properties[name];

                                    if (currentValue != null)
                                    {
                                        Type type = reader.GetFieldType(i);
                                        if (type != null)
                                        {
                                            currentValue.PropertyValue = type.IsValueType
                                                ? Activator.CreateInstance(type)
                                                : null;
                                        }

                                        currentValue.IsDirty = false;
                                        currentValue.Deserialized = true;
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (SqlException e)
            {
                // Only SqlException is intercepted; XML or number format errors from the
                // conversions above propagate unchanged. With logging on, callers see only the
                // generic message; otherwise throw; rethrows the original with its stack trace.
                if (WriteExceptionsToEventLog)
                {
                    LogUtility.WriteApplicationEventLog(e);
                    throw new ProviderException(ExceptionMessage);
                }
                throw;
            }

        }

        public override int DeleteInactiveProfiles(ProfileAuthenticationOption authenticationOption,
                                                   DateTime userInactiveSinceDate)
        {
            throw new NotImplementedException();
        }

        public override int DeleteProfiles(string[] usernames)
        {
            throw new NotImplementedException();
        }

        public override int DeleteProfiles(ProfileInfoCollection profiles)
        {
            throw new NotImplementedException();
        }

        public override ProfileInfoCollection FindInactiveProfilesByUserName
            (ProfileAuthenticationOption authenticationOption, string usernameToMatch,
             DateTime userInactiveSinceDate,
             int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotImplementedException();
        }

        public override ProfileInfoCollection FindProfilesByUserName(ProfileAuthenticationOption authenticationOption,
                                                                     string usernameToMatch, int pageIndex, int pageSize,
                                                                     out int totalRecords)
        {
            throw new NotImplementedException();
        }

        public override ProfileInfoCollection GetAllInactiveProfiles(ProfileAuthenticationOption authenticationOption,
                                                                     DateTime userInactiveSinceDate, int pageIndex,
                                                                     int pageSize, out int totalRecords)
        {
            throw new NotImplementedException();
        }

        public override ProfileInfoCollection GetAllProfiles(ProfileAuthenticationOption authenticationOption,
                                                             int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotImplementedException();
        }

        public override int GetNumberOfInactiveProfiles(ProfileAuthenticationOption authenticationOption,
                                                        DateTime userInactiveSinceDate)
        {
            throw new NotImplementedException();
        }

        public override void SetPropertyValues(SettingsContext context, SettingsPropertyValueCollection collection)
        {
            throw new NotImplementedException();
        }
    }
}
