namespace Lannera.Afx.Security
{
    using System;
    using System.Data;
    using System.Linq;
    using System.Security.Principal;
    using System.Web;
    using System.Web.Configuration;
    using System.Web.Security;
    using System.Xml.Linq;
    using Lannera.Afx.Utilities;
    using DPFP;
    using DPFP.Verification;

    /// <summary>
    /// DomainAuthenticationProvider
    /// </summary>
    public static class DomainAuthenticationProvider
    {
        /// <summary>
        /// eventSource field
        /// </summary>
        private const string EventSource = "DomainAuthenticationProvider";

        /// <summary>
        /// Gets the authentication mode.
        /// </summary>
        /// <value>
        /// The authentication mode.
        /// </value>
        public static AuthenticationMode AuthenticationMode
        {
            get
            {
                var authType = HttpContext.Current.User.Identity.AuthenticationType;

                return string.IsNullOrEmpty(authType) || authType == "Forms"
                           ? AuthenticationMode.Forms
                           : AuthenticationMode.Windows;
            }
        }

        /// <summary>
        /// Gets the default URL.
        /// </summary>
        /// <value>
        /// The default URL.
        /// </value>
        public static string DefaultUrl
        {
            get
            {
                return FormsAuthentication.DefaultUrl.TrimStart(new[] { '/' });
            }
        }

        /// <summary>
        /// Signouts this instance.
        /// </summary>
        public static void Signout()
        {
            if (AuthenticationMode == AuthenticationMode.Forms)
            {
                FormsAuthentication.SignOut();

                // destroy session object and session ID
                HttpContext.Current.Session.Abandon();

                // Bustin' out
                HttpContext.Current.Response.Cookies.Add(
                    new HttpCookie("ASP.NET_SessionId", string.Empty));
            }
        }

        /// <summary>
        /// Sets the authentication cookie.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="persistent">if set to <c>true</c> [persistent].</param>
        /// <param name="data">The user data.</param>
        public static void SetAuthCookie(string userName, bool persistent, string data = null)
        {
            // RE: http://support.microsoft.com/kb/913009
            HttpCookie cookie = FormsAuthentication.GetAuthCookie(userName, persistent);
            FormsAuthenticationTicket ticket = FormsAuthentication.Decrypt(cookie.Value);

            var tkt = new FormsAuthenticationTicket(
                ticket.Version,
                ticket.Name,
                ticket.IssueDate,
                ticket.Expiration,
                persistent,
                data,
                ticket.CookiePath);

            var encTicket = FormsAuthentication.Encrypt(tkt);

            cookie.Value = encTicket;
            HttpContext.Current.Response.Cookies.Add(cookie);
        }

        /// <summary>
        /// Gets the user ID.
        /// </summary>
        /// <returns>UserID.</returns>
        public static long GetUserID()
        {
            return GetUserID(HttpContext.Current.User.Identity.Name);
        }

        /// <summary>
        /// Gets the user ID.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <returns>UserID.</returns>
        public static long GetUserID(string userName)
        {
            var provider = (DomainMembershipProvider)Membership.Provider;
            return provider.GetUserID(userName, AuthenticationMode);
        }

        /// <summary>
        /// Validates the windows user.
        /// </summary>
        /// <returns>True if user is valid, false if not.</returns>
        public static bool ValidateWindowsUser()
        {
            HttpContext context = HttpContext.Current;
            if (context.User.Identity.IsAuthenticated)
            {
                var provider = (DomainMembershipProvider)Membership.Provider;

                try
                {
                    WindowsIdentity wi = context.Request.LogonUserIdentity;
                    if (wi != null)
                    {
                        string userName = provider.GetUserName(wi.Name);

                        if (userName != null)
                        {
                            SetAuthCookie(userName, false, "AuthType=Windows");
                            return true;
                        }
                    }
                }
                catch
                {
                    // Nothing here
                }
            }

            return false;
        }
        
        /// <summary>
        /// Validates a forms-authenticated user against the database
        /// </summary>
        /// <param name="userName">userName to validate against the database.</param>
        /// <param name="password">password to validate against the database.</param>
        /// <param name="rememberMe">if set to <c>true</c> persist authentication information as cookies.</param>
        /// <returns>True if user is valid, false if not.</returns>
        public static bool ValidateUser(string userName, string password, bool rememberMe)
        {
            var provider = (DomainMembershipProvider)Membership.Provider;
            try
            {
                // grab user token from database
                string userToken = provider.GetToken(userName);

                // convert string into an xml object
                if (userToken != null)
                {
                    XElement tkn = XElement.Parse(userToken);

                    // compute credentials using tokens and 
                    // password user entered
                    string credentials = SecurePassword.CreateSecureCredentials(
                                    tkn,
                                    password);

                    // validate user name and computed credentials 
                    // against the database
                    if (Membership.ValidateUser(userName, credentials))
                    {
                        SetAuthCookie(userName, rememberMe, "AuthType=Forms");
                        return true;
                    }
                }
            }
            catch
            {
                // Nothing here
            }

            return false;
        }

        /// <summary>
        /// Validates a user against a fingerprint scan
        /// </summary>
        /// <param name="fingerPrint">The fingerprint scan (template) as hex string.</param>
        /// <param name="rememberMe">if set to <c>true</c> persist authentication information as cookies.</param>
        /// <param name="userName">Username to match from the fingerprint.</param>
        /// <returns>True if fingerprint is valid, false if not.</returns>
        public static bool ValidateUser(string fingerPrint, bool rememberMe, ref string userName)
        {
            return ValidateUser(fingerPrint, rememberMe, 0, ref userName);
        }

        /// <summary>
        /// Validates a user against a fingerprint scan
        /// </summary>
        /// <param name="fingerPrint">The fingerprint scan (template) as hex string.</param>
        /// <param name="rememberMe">if set to <c>true</c> persist authentication information as cookies.</param>
        /// <param name="userID">Userid of user to match with the fingerprint.</param>
        /// <param name="userName">Username to match from the fingerprint.</param>
        /// <returns>True if fingerprint is valid, false if not.</returns>
        public static bool ValidateUser(string fingerPrint, bool rememberMe, long userID, ref string userName)
        {
            var foundUser = false;
            var provider = (DomainMembershipProvider)Membership.Provider;

            byte[] buffer = StringUtilities.HexStringToByteArray(fingerPrint);

            using (DataTable dt = provider.GetUserFingerprintTemplates())
            {
                if (dt.Rows.Count > 0)
                {
                    var verificator = new Verification();
                    var verificationResult = new Verification.Result();
                    var feature = new FeatureSet();
                    var template = new Template();

                    feature.DeSerialize(buffer);

                    // Check first if we're dealing with user's profile or device fingerprint login code
                    if (userID > 0)
                    {
                        DataRow matchingRow = dt.AsEnumerable().Where(a => a.Field<long>("UserID") == userID).FirstOrDefault<DataRow>();

                        if (matchingRow != null)
                        {
                            template.DeSerialize((byte[])matchingRow.Field<object>("FingerprintTemplate"));
                            try
                            {
                                verificator.Verify(feature, template, ref verificationResult);
                            }
                            catch
                            { }

                            if (verificationResult.Verified)
                            {
                                SetAuthCookie(matchingRow.Field<string>("Email").ToString(), rememberMe, "AuthType=Forms");
                                userName = matchingRow.Field<string>("Email").ToString();
                                foundUser = true;
                            }
                        }
                    }

                    // Matching for unlock fingerprint code
                    if (!foundUser)
                    {
                        foreach (DataRow userRow in dt.Rows)
                        {
                            template.DeSerialize((byte[])userRow["FingerprintTemplate"]);
                            try
                            {
                                verificator.Verify(feature, template, ref verificationResult);
                            }
                            catch
                            { }

                            if (verificationResult.Verified)
                            {
                                SetAuthCookie(userRow["Email"].ToString(), rememberMe, "AuthType=Forms");
                                userName = userRow["Email"].ToString();
                                foundUser = true;
                                break;
                            }
                        }
                    }
                }
            }

            return foundUser;
        }

        /// <summary>
        /// Gets the user password reset question.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        public static string GetResetQuestion(string userName)
        {
            var provider = (DomainMembershipProvider)Membership.Provider;
            return provider.GetPasswordQuestion(userName);
        }

        /// <summary>
        /// Validates answer to reset password question.
        /// </summary>
        /// <param name="userName">Name of the user.</param>
        /// <param name="question">The question.</param>
        /// <param name="answer">The answer.</param>
        /// <returns>True is question and answer a user plugs in is what is on the database.</returns>
        public static bool ResetPassword(string userName, string question, string answer)
        {
            var provider = (DomainMembershipProvider)Membership.Provider;
            try
            {
                string resetTokens = provider.GetResetToken(userName);
                if (resetTokens != null)
                {
                    XElement tokens = XElement.Parse(resetTokens);
                    if (tokens.Value == question)
                    {
                        string resetSecurePhrase = SecurePassword.CreateSecureCredentials(tokens, answer);
                        provider.ResetPassword(userName, resetSecurePhrase);
                        return true;
                    }
                }
            }
            catch
            {
                // Nothing here
            }

            return false;
        }
    }
}
