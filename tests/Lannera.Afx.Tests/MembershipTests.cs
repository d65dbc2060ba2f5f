/*
 * Exercises sign-in against the seeded security database through password sign-in, the challenge
 * credentials of DomainMembershipProvider, fingerprint templates, password reset by question and
 * answer, and Windows names. Each test starts with SecurityDatabase.NewRequest, so the forms
 * cookie is written into a fresh HttpContext of its own.
 */
using System.Web;
using System.Web.Configuration;
using System.Web.Security;
using Lannera.Afx.Security;
using Xunit;

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// Sign-in through DomainAuthenticationProvider and the configured DomainMembershipProvider,
    /// on the SQL Server stand-in with the example seed (scripts/test.sh).
    /// </summary>
    public class MembershipTests
    {
        public MembershipTests()
        {
            SecurityDatabase.NewRequest();
        }

        /// <summary>
        /// This is the forms cookie a successful ValidateUser sets on the current response, so it
        /// is only present after such a call.
        /// </summary>
        private static string AuthCookie
        {
            get { return HttpContext.Current.Response.Cookies[FormsAuthentication.FormsCookieName].Value; }
        }

        [Fact]
        public void FormsSignInChecksThePassword()
        {
            Assert.False(DomainAuthenticationProvider.ValidateUser("bob@example.local", "wrong", false));
            Assert.False(DomainAuthenticationProvider.ValidateUser("nobody@example.local", "Secret#42", false));
            Assert.True(DomainAuthenticationProvider.ValidateUser("bob@example.local", "Secret#42", false));
            // The decrypted ticket names the user, and its user data marks a forms sign-in.
            var ticket = FormsAuthentication.Decrypt(AuthCookie);
            Assert.Equal("bob@example.local", ticket.Name);
            Assert.Equal("AuthType=Forms", ticket.UserData);
            Assert.Equal(2, DomainAuthenticationProvider.GetUserID("bob@example.local"));
        }

        [Fact]
        public void CredentialsOfAnEarlierChallengeAreRefused()
        {
            var provider = (DomainMembershipProvider)Membership.Provider;
            // GetToken issues a token with salt and challenge, and asking again issues a new
            // challenge, so credentials built from the first token no longer validate.
            var token = System.Xml.Linq.XElement.Parse(provider.GetToken("bob@example.local"));
            var credentials = SecurePassword.CreateSecureCredentials(token, "Secret#42");
            provider.GetToken("bob@example.local");
            Assert.False(Membership.ValidateUser("bob@example.local", credentials));
        }

        [Fact]
        public void FingerprintSignInMatchesTheStoredTemplate()
        {
            string userName = null;
            // A template matching no one leaves userName null; the overload with the extra
            // argument 1 matches its template to the other seeded user.
            Assert.False(DomainAuthenticationProvider.ValidateUser("FFFF", false, ref userName));
            Assert.Null(userName);
            Assert.True(DomainAuthenticationProvider.ValidateUser("0A0B0C0D", false, ref userName));
            Assert.Equal("bob@example.local", userName);
            Assert.True(DomainAuthenticationProvider.ValidateUser("01020304", false, 1, ref userName));
            Assert.Equal("ada@example.local", userName);
        }

        [Fact]
        public void PasswordResetNeedsTheRightAnswer()
        {
            var provider = (DomainMembershipProvider)Membership.Provider;
            Assert.Equal("Home town?", DomainAuthenticationProvider.GetResetQuestion("bob@example.local"));
            // A wrong answer or a wrong question refuses the reset, and the provider's
            // ResetPassword refuses a plain answer by throwing; only credentials built from a
            // reset token succeed.
            Assert.False(DomainAuthenticationProvider.ResetPassword("bob@example.local", "Home town?", "Bergen"));
            Assert.False(DomainAuthenticationProvider.ResetPassword("bob@example.local", "Other question?", "Oslo"));
            Assert.Throws<MembershipPasswordException>(() => provider.ResetPassword("bob@example.local", "Oslo"));

            var token = System.Xml.Linq.XElement.Parse(provider.GetResetToken("bob@example.local"));
            var password = provider.ResetPassword("bob@example.local", SecurePassword.CreateSecureCredentials(token, "Oslo"));
            try
            {
                Assert.False(DomainAuthenticationProvider.ValidateUser("bob@example.local", "Secret#42", false));
                Assert.True(DomainAuthenticationProvider.ValidateUser("bob@example.local", password, false));
            }
            finally
            {
                // Puts back the seeded salt and hash of user 2, so later tests can still sign in
                // with the original password.
                SecurityDatabase.Execute("UPDATE Security.Users u SET u.PasswordSalt = 'c2FsdC1ib2I=', u.PasswordHash = 'NIHBSteuhonDzeEfQdE2syTrt2o=' WHERE u.UserID = 2");
            }
        }

        [Fact]
        public void WindowsNameMapsToTheUserName()
        {
            var provider = (DomainMembershipProvider)Membership.Provider;
            // A domain-qualified Windows name resolves to the stored user name and ID, and an
            // unknown one gives null.
            Assert.Equal("ada@example.local", provider.GetUserName(@"EXAMPLE\ada"));
            Assert.Null(provider.GetUserName(@"EXAMPLE\nobody"));
            Assert.Equal(1, provider.GetUserID(@"EXAMPLE\ada", AuthenticationMode.Windows));
        }
    }
}
