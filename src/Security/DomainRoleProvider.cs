/*
 * Answers ASP.NET role queries by running one SQL Server stored procedure per query. Each query
 * opens a new connection from the connection string that Initialize stores, so Initialize must run
 * before any query. List queries hand the open command to ToArray, which returns the first column
 * of each row, while membership and existence checks read a single scalar and convert it with
 * ToBoolean. Every procedure receives ApplicationName, and all but GetAllRoles and RoleExists also
 * receive the current DomainAuthenticationProvider authentication mode. SQL errors are handled
 * according to WriteExceptionsToEventLog: either logged and replaced by a generic
 * ProviderException, or rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Data;
using System.Data.SqlClient;
using System.Security.AccessControl;
using System.Web;
using System.Web.Security;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Diagnostics;
using System.Web.Hosting;

namespace Lannera.Afx.Security
{
    public class DomainRoleProvider : RoleProvider
    {
        /// <summary>
        /// Provider name used when Initialize gets an empty name.
        /// </summary>
        private const string EventSource = "DomainRoleProvider";
        private const string ExceptionMessage = "An exception occurred. Please check the Event Log.";
        /// <summary>
        /// Stored procedure names; each query runs one of these with CommandType.StoredProcedure.
        /// </summary>
        private const string PrGetAllRoles = "Security.Pr_GetAllRoles";
        private const string PrGetRolesForUser = "Security.Pr_GetRolesForUser";
        private const string PrGetUsersInRole = "Security.Pr_GetUsersInRole";
        private const string PrIsUserInRole = "Security.Pr_IsUserInRole";
        private const string PrRoleExists = "Security.Pr_RoleExists";
        private const string PrFindUsersInRole = "Security.Pr_FindUsersInRole";

        /// <summary>
        /// Set from the writeExceptionsToEventLog config entry; it decides whether SQL errors are
        /// logged and masked or rethrown.
        /// </summary>
        public bool WriteExceptionsToEventLog { get; set; }

        public override string ApplicationName { get; set; }

        /// <summary>
        /// Null until Initialize succeeds; read by every query.
        /// </summary>
        private string _connectionString;
        private ConnectionStringSettings _connectionStringSettings;

        public override void AddUsersToRoles(string[] usernames, string[] rolenames)
        {
        }

        public override void CreateRole(string rolename)
        {
        }

        public override bool DeleteRole(string rolename, bool throwOnPopulatedRole)
        {
            return true;
        }

        public override void RemoveUsersFromRoles(string[] usernames, string[] rolenames)
        {
        }

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null) throw new ArgumentNullException("config");

            if (name.Length == 0) name = EventSource;

            // A missing or empty description gets a default before base.Initialize reads it.
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Simple SQL Role provider");
            }

            base.Initialize(name, config);

            // A missing or whitespace-only applicationName falls back to the hosting environment's
            // virtual path.
            if ((config["applicationName"] == null) || (config["applicationName"].Trim() == ""))
                this.ApplicationName = HostingEnvironment.ApplicationVirtualPath;
            else
                this.ApplicationName = config["applicationName"];


            // Only a value equal to "true", ignoring case, turns logging on. Any other value, such
            // as "yes" or "1", leaves the property as it was.
            if (config["writeExceptionsToEventLog"] != null)
                if (config["writeExceptionsToEventLog"].ToUpper() == "TRUE")
                    WriteExceptionsToEventLog = true;

            // An unknown connectionStringName or a blank connection string stops initialization
            // with a ProviderException.
            _connectionStringSettings = ConfigurationManager.ConnectionStrings[config["connectionStringName"]];

            if (_connectionStringSettings == null || _connectionStringSettings.ConnectionString.Trim() == "")
                throw new ProviderException("Connection string cannot be blank.");

            _connectionString = _connectionStringSettings.ConnectionString;
        }

        public override string[] GetAllRoles()
        {
            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = PrGetAllRoles;
                        // Filters only by application, without the authentication mode.
                        cmd.Parameters.AddWithValue("@AppName", ApplicationName);
                        cmd.Connection.Open();
                        return ToArray(cmd);
                    }
                }
            }
            catch (SqlException e)
            {
                // With logging on, the SQL error goes to the event log and callers get a
                // ProviderException carrying only the generic message; otherwise throw; rethrows
                // the original with its stack trace. The other queries handle errors the same way.
                if (WriteExceptionsToEventLog)
                {
                    LogUtility.WriteApplicationEventLog(e);
                    throw new ProviderException(ExceptionMessage);
                }
                throw;
            }
        }

        public override string[] GetRolesForUser(string userName)
        {
            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = PrGetRolesForUser;
                        cmd.Parameters.AddWithValue("@AppName", ApplicationName);
                        cmd.Parameters.AddWithValue("@UserName", userName);
                        // The authentication mode is passed as the text of its ToString(),
                        // alongside the user name.
                        cmd.Parameters.AddWithValue("@AuthMode", DomainAuthenticationProvider.AuthenticationMode.ToString());
                        cmd.Connection.Open();
                        return ToArray(cmd);
                    }
                }
            }
            catch (SqlException e)
            {
                if (WriteExceptionsToEventLog)
                {
                    LogUtility.WriteApplicationEventLog(e);
                    throw new ProviderException(ExceptionMessage);
                }
                throw;
            }
        }

        public override string[] GetUsersInRole(string roleName)
        {
            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = PrGetUsersInRole;
                        cmd.Parameters.AddWithValue("@AppName", ApplicationName);
                        // Users are looked up by role name within the application and the current
                        // authentication mode.
                        cmd.Parameters.AddWithValue("@RoleName", roleName);
                        cmd.Parameters.AddWithValue("@AuthMode", DomainAuthenticationProvider.AuthenticationMode.ToString());
                        cmd.Connection.Open();
                        return ToArray(cmd);
                    }
                }
            }
            catch (SqlException e)
            {
                if (WriteExceptionsToEventLog)
                {
                    LogUtility.WriteApplicationEventLog(e);
                    throw new ProviderException(ExceptionMessage);
                }
                throw;
            }
        }

        public override bool IsUserInRole(string userName, string roleName)
        {
            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = PrIsUserInRole;
                        cmd.Parameters.AddWithValue("@AppName", ApplicationName);
                        cmd.Parameters.AddWithValue("@RoleName", roleName);
                        cmd.Parameters.AddWithValue("@UserName", userName);
                        cmd.Parameters.AddWithValue("@AuthMode", DomainAuthenticationProvider.AuthenticationMode.ToString());
                        cmd.Connection.Open();
                        // The scalar returned by the procedure is converted by the ToBoolean
                        // extension to give the answer.
                        return cmd.ExecuteScalar().ToBoolean();
                    }
                }
            }
            catch (SqlException e)
            {
                if (WriteExceptionsToEventLog)
                {
                    LogUtility.WriteApplicationEventLog(e);
                    throw new ProviderException(ExceptionMessage);
                }
                throw;
            }
        }

        public override bool RoleExists(string roleName)
        {
            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = PrRoleExists;
                        cmd.Parameters.AddWithValue("@AppName", ApplicationName);
                        cmd.Parameters.AddWithValue("@RoleName", roleName);
                        // Checks by application and role name only.
                        cmd.Connection.Open();
                        return cmd.ExecuteScalar().ToBoolean();
                    }
                }
            }
            catch (SqlException e)
            {
                if (WriteExceptionsToEventLog)
                {
                    LogUtility.WriteApplicationEventLog(e);
                    throw new ProviderException(ExceptionMessage);
                }
                throw;
            }
        }

        public override string[] FindUsersInRole(string roleName, string userNameToMatch)
        {
            try
            {
                using (var connection = new SqlConnection(_connectionString))
                {
                    using (var cmd = connection.CreateCommand())
                    {
                        cmd.CommandType = CommandType.StoredProcedure;
                        cmd.CommandText = PrFindUsersInRole;
                        cmd.Parameters.AddWithValue("@AppName", ApplicationName);
                        cmd.Parameters.AddWithValue("@RoleName", roleName);
                        // The partial user name goes into the same @UserName parameter the other
                        // queries use; this method applies no wildcard handling of its own.
                        cmd.Parameters.AddWithValue("@UserName", userNameToMatch);
                        cmd.Parameters.AddWithValue("@AuthMode", DomainAuthenticationProvider.AuthenticationMode.ToString());
                        cmd.Connection.Open();
                        return ToArray(cmd);
                    }
                }
            }
            catch (SqlException e)
            {
                if (WriteExceptionsToEventLog)
                {
                    LogUtility.WriteApplicationEventLog(e);
                    throw new ProviderException(ExceptionMessage);
                }
                throw;
            }
        }

        /// <summary>
        /// Returns the first column of every row as a string, in row order. No rows give an empty
        /// array, and a NULL cell becomes an empty string because DBNull.ToString() returns "".
        /// </summary>
        private static string[] ToArray(SqlCommand cmd)
        {
            // CloseConnection closes the connection as soon as the reader is disposed, before the
            // caller's using block disposes it.
            using (var reader = cmd.ExecuteReader(CommandBehavior.CloseConnection))
            {
                var roles = new List<String>();
                while (reader.Read())
                {
                    roles.Add(reader[0].ToString());
                }
                return roles.ToArray();
            }
        }
    }
}
