/*
 * Implements the ASP.NET membership provider only through the Security stored procedures, each run
 * by Execute on a new command built from the configured connection string. Initialize must run
 * before any other call, since it sets that connection string. Sign-in and reset use challenges:
 * GetToken and GetResetToken pass a new challenge to their procedure and return it with a salt as
 * XML, and ValidateUser and ResetPassword later check the client's reply through Matches against
 * the Challenge read back. Members outside this flow, such as CreateUser or GetUser, throw
 * NotImplementedException.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using System.Configuration.Provider;
using System.Data;
using System.Data.SqlClient;
using System.Web.Configuration;
using System.Web.Hosting;
using System.Web.Security;
using System.Xml.Linq;
using Lannera.Afx.ComponentModel;
using Lannera.Afx.Diagnostics;

namespace Lannera.Afx.Security
{
    /// <summary>
    /// Membership provider on the Security stored procedures. Passwords and reset answers are kept
    /// as Hash(Hash(text), salt); a caller proves it knows them by sending Hash(that, challenge)
    /// for the challenge handed out last with a token.
    /// </summary>
    public class DomainMembershipProvider : MembershipProvider
    {
        private const string EventSource = "DomainMembershipProvider";
        private const string ExceptionMessage = "An exception occurred. Please check the Event Log.";
        /// <summary>
        /// Every database call in this class goes to one of these Security-schema procedures.
        /// </summary>
        private const string PrGetUserID = "Security.Pr_GetUserID";
        private const string PrGetUserName = "Security.Pr_GetUserName";
        private const string PrGetToken = "Security.Pr_GetToken";
        private const string PrGetResetToken = "Security.Pr_GetResetToken";
        private const string PrGetCredentials = "Security.Pr_GetCredentials";
        private const string PrGetPasswordQuestion = "Security.Pr_GetPasswordQuestion";
        private const string PrGetUserFingerprintTemplates = "Security.Pr_GetUserFingerprintTemplates";
        private const string PrSetPassword = "Security.Pr_SetPassword";

        public bool WriteExceptionsToEventLog { get; set; }

        public override string ApplicationName { get; set; }

        private string _connectionString;
        private ConnectionStringSettings _connectionStringSettings;

        public override void Initialize(string name, NameValueCollection config)
        {
            if (config == null) throw new ArgumentNullException("config");

            // An empty provider name falls back to the event source name, while a null name throws
            // at this line.
            if (name.Length == 0) name = EventSource;

            // The description is filled in before base.Initialize, which reads it from the config.
            if (string.IsNullOrEmpty(config["description"]))
            {
                config.Remove("description");
                config.Add("description", "Simple SQL Membership provider");
            }

            base.Initialize(name, config);

            // With no applicationName, the site's virtual path is used, for example "/" for a site
            // at the root.
            if ((config["applicationName"] == null) || (config["applicationName"].Trim() == ""))
                this.ApplicationName = HostingEnvironment.ApplicationVirtualPath;
            else
                this.ApplicationName = config["applicationName"];

            // "true" in any letter case turns on event logging, and any other value or none leaves
            // it off.
            if (config["writeExceptionsToEventLog"] != null)
                if (config["writeExceptionsToEventLog"].ToUpper() == "TRUE")
                    WriteExceptionsToEventLog = true;

            // connectionStringName picks an entry of the connectionStrings section, and a missing
            // or blank entry stops initialization with a ProviderException.
            _connectionStringSettings = ConfigurationManager.ConnectionStrings[config["connectionStringName"]];

            if (_connectionStringSettings == null || _connectionStringSettings.ConnectionString.Trim() == "")
                throw new ProviderException("Connection string cannot be blank.");

            _connectionString = _connectionStringSettings.ConnectionString;
        }

        public long GetUserID(string userName, AuthenticationMode authMode)
        {
            // The mode is sent as its enum name, for example "Forms" or "Windows".
            return Execute(cmd => cmd.ExecuteScalar<long>(), PrGetUserID, "@UserName", userName, "@AuthMode", authMode.ToString());
        }

        public string GetUserName(string windowsUserName)
        {
            return Execute(cmd => cmd.ExecuteScalar<string>(), PrGetUserName, "@WindowsUserName", windowsUserName);
        }

        /// <summary>
        /// Hands out a fresh challenge with the user's password salt, or null for an unknown user.
        /// </summary>
        public string GetToken(string userName)
        {
            // CreateSalt supplies this request's challenge, which goes to the procedure with the
            // user name. A null salt coming back means the user is unknown.
            var challenge = SecurePassword.CreateSalt();
            var salt = Execute(cmd => cmd.ExecuteScalar<string>(), PrGetToken, "@UserName", userName, "@Challenge", challenge);
            // The result looks like <Token Salt="s" Challenge="c" />, where s and c stand for the
            // two values.
            return salt == null ? null : new XElement("Token", new XAttribute("Salt", salt), new XAttribute("Challenge", challenge)).ToString();
        }

        /// <summary>
        /// The user's reset question as the token's text, with a fresh challenge and the answer's
        /// salt; null for an unknown user.
        /// </summary>
        public string GetResetToken(string userName)
        {
            var challenge = SecurePassword.CreateSalt();
            // The table is disposed when done. Only its first row is read, and it holds the
            // question and the answer's salt.
            using (var table = Execute(cmd => cmd.FetchDataTable(), PrGetResetToken, "@UserName", userName, "@Challenge", challenge))
            {
                if (table.Rows.Count == 0)
                    return null;

                var row = table.Rows[0];
                // The question becomes the element's text, as in <Token Salt="s"
                // Challenge="c">question</Token>.
                return new XElement("Token", row.Field<string>("PasswordQuestion"), new XAttribute("Salt", row.Field<string>("AnswerSalt")), new XAttribute("Challenge", challenge)).ToString();
            }
        }

        public DataTable GetUserFingerprintTemplates()
        {
            return Execute(cmd => cmd.FetchDataTable(), PrGetUserFingerprintTemplates);
        }

        public string GetPasswordQuestion(string userName)
        {
            return Execute(cmd => cmd.ExecuteScalar<string>(), PrGetPasswordQuestion, "@UserName", userName);
        }

        public override bool ValidateUser(string userName, string password)
        {
            // The password argument is the client's reply hashed with the challenge, not the typed
            // password.
            return Matches(userName, "PasswordHash", password);
        }

        public override string ResetPassword(string userName, string answer)
        {
            // The answer is checked the same way as a password but against AnswerHash, and a wrong
            // answer throws instead of returning false.
            if (!Matches(userName, "AnswerHash", answer))
                throw new MembershipPasswordException("The password answer is wrong.");

            // GeneratePassword makes exactly 8 characters, with at least 1 non-alphanumeric
            // character, taken from the two properties below. The password is stored as
            // Hash(Hash(password), new salt) and returned to the caller in plain text.
            var password = Membership.GeneratePassword(MinRequiredPasswordLength, MinRequiredNonAlphanumericCharacters);
            var salt = SecurePassword.CreateSalt();
            Execute(cmd => SqlUtilities.ExecuteNonQuery(cmd), PrSetPassword, "@UserName", userName, "@PasswordSalt", salt, "@PasswordHash", SecurePassword.Hash(SecurePassword.Hash(password), salt));
            return password;
        }

        /// <summary>
        /// True when the credentials are the stored hash hashed again with the current challenge.
        /// </summary>
        private bool Matches(string userName, string hashColumn, string credentials)
        {
            using (var table = Execute(cmd => cmd.FetchDataTable(), PrGetCredentials, "@UserName", userName))
            {
                // An unknown user gives no row, and so false rather than an error.
                if (table.Rows.Count == 0)
                    return false;

                var row = table.Rows[0];
                // A null hash or a null Challenge fails. Otherwise the stored hash is hashed with
                // the challenge and compared by exact string equality, so the client's reply must
                // match the text form that Hash produces.
                return !row.IsNull(hashColumn) && !row.IsNull("Challenge")
                    && SecurePassword.Hash(row.Field<string>(hashColumn), row.Field<string>("Challenge")) == credentials;
            }
        }

        private T Execute<T>(Func<SqlCommand, T> handler, string procedure, params object[] parameters)
        {
            try
            {
                var cmd = SqlUtilities.CreateCommand(_connectionString, procedure, CommandType.StoredProcedure);
                cmd.AddParameters(parameters);
                return handler(cmd);
            }
            catch (SqlException e)
            {
                // With event logging on, a SqlException is logged and replaced by a
                // ProviderException with a generic message. Otherwise it is rethrown unchanged,
                // and other exceptions always pass through.
                if (WriteExceptionsToEventLog)
                {
                    LogUtility.WriteApplicationEventLog(e);
                    throw new ProviderException(ExceptionMessage);
                }
                throw;
            }
        }

        public override bool EnablePasswordRetrieval { get { return false; } }

        public override bool EnablePasswordReset { get { return true; } }

        public override bool RequiresQuestionAndAnswer { get { return true; } }

        public override int MaxInvalidPasswordAttempts { get { return 5; } }

        public override int PasswordAttemptWindow { get { return 10; } }

        public override bool RequiresUniqueEmail { get { return true; } }

        public override MembershipPasswordFormat PasswordFormat { get { return MembershipPasswordFormat.Hashed; } }

        /// <summary>
        /// This value and the one below also set the length and symbol count of the passwords that
        /// ResetPassword creates.
        /// </summary>
        public override int MinRequiredPasswordLength { get { return 8; } }

        public override int MinRequiredNonAlphanumericCharacters { get { return 1; } }

        public override string PasswordStrengthRegularExpression { get { return string.Empty; } }

        public override MembershipUser CreateUser(string username, string password, string email, string passwordQuestion, string passwordAnswer, bool isApproved, object providerUserKey, out MembershipCreateStatus status)
        {
            throw new NotImplementedException();
        }

        public override bool ChangePasswordQuestionAndAnswer(string username, string password, string newPasswordQuestion, string newPasswordAnswer)
        {
            throw new NotImplementedException();
        }

        public override string GetPassword(string username, string answer)
        {
            throw new NotImplementedException();
        }

        public override bool ChangePassword(string username, string oldPassword, string newPassword)
        {
            throw new NotImplementedException();
        }

        public override void UpdateUser(MembershipUser user)
        {
            throw new NotImplementedException();
        }

        public override bool UnlockUser(string userName)
        {
            throw new NotImplementedException();
        }

        public override MembershipUser GetUser(object providerUserKey, bool userIsOnline)
        {
            throw new NotImplementedException();
        }

        public override MembershipUser GetUser(string username, bool userIsOnline)
        {
            throw new NotImplementedException();
        }

        public override string GetUserNameByEmail(string email)
        {
            throw new NotImplementedException();
        }

        public override bool DeleteUser(string username, bool deleteAllRelatedData)
        {
            throw new NotImplementedException();
        }

        public override MembershipUserCollection GetAllUsers(int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotImplementedException();
        }

        public override int GetNumberOfUsersOnline()
        {
            throw new NotImplementedException();
        }

        public override MembershipUserCollection FindUsersByName(string usernameToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotImplementedException();
        }

        public override MembershipUserCollection FindUsersByEmail(string emailToMatch, int pageIndex, int pageSize, out int totalRecords)
        {
            throw new NotImplementedException();
        }
    }
}
