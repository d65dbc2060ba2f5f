/*
 * Checks the role and profile providers against the seeded security database. Role tests go
 * through the static Roles API, so they reach whatever provider App.config registers. Profile
 * tests build a DomainProfileProvider directly and request UserProfile's values. A Windows
 * principal on the current HttpContext switches the role provider to Windows account names.
 */
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Configuration;
using System.Linq;
using System.Reflection;
using System.Security.Principal;
using System.Web;
using System.Web.Security;
using Lannera.Afx.Security;
using Xunit;

namespace Lannera.Afx.Tests
{
    /// <summary>
    /// DomainRoleProvider and DomainProfileProvider as App.config sets them up, on the stand-in
    /// with the example seed.
    /// </summary>
    public class ProviderTests
    {
        public ProviderTests()
        {
            // Each test gets a fresh HttpContext with an anonymous principal, so the Windows
            // principal set by one test does not carry into the next.
            SecurityDatabase.NewRequest();
        }

        [Fact]
        public void RolesComeFromTheProcedures()
        {
            Assert.IsType<DomainRoleProvider>(Roles.Provider);
            Assert.Equal(new[] { "Administrators", "Editors", "Viewers" }, Roles.GetAllRoles());
            Assert.Equal(new[] { "Administrators", "Editors" }, Roles.GetRolesForUser("ada@example.local"));
            // An unknown user and a role with no members both give empty arrays rather than null.
            Assert.Empty(Roles.GetRolesForUser("nobody@example.local"));
            Assert.Equal(new[] { "ada@example.local", "bob@example.local" }, Roles.GetUsersInRole("Editors"));
            Assert.Empty(Roles.GetUsersInRole("Viewers"));
            Assert.True(Roles.IsUserInRole("ada@example.local", "Administrators"));
            Assert.False(Roles.IsUserInRole("bob@example.local", "Administrators"));
            Assert.True(Roles.RoleExists("Viewers"));
            Assert.False(Roles.RoleExists("Nobody"));
            // FindUsersInRole matches part of the user name, so one editor is found for "bob" and
            // none for "zed".
            Assert.Equal(new[] { "bob@example.local" }, Roles.FindUsersInRole("Editors", "bob"));
            Assert.Empty(Roles.FindUsersInRole("Editors", "zed"));
        }

        [Fact]
        public void WindowsSignInUsesWindowsNames()
        {
            // With a Negotiate identity, the provider works in Windows names: the DOMAIN\name form
            // finds roles, the e-mail form finds none, and role members come back as Windows
            // names.
            HttpContext.Current.User = new GenericPrincipal(new GenericIdentity(@"EXAMPLE\ada", "Negotiate"), null);
            Assert.Equal(new[] { "Administrators", "Editors" }, Roles.GetRolesForUser(@"EXAMPLE\ada"));
            Assert.Empty(Roles.GetRolesForUser("ada@example.local"));
            Assert.Equal(new[] { @"EXAMPLE\ada" }, Roles.GetUsersInRole("Editors"));
        }

        /// <summary>
        /// Asks the provider for UserProfile's properties as ASP.NET's profile module does.
        /// </summary>
        private static SettingsPropertyValueCollection Profile(string userName)
        {
            var provider = new DomainProfileProvider();
            // Initialized by hand with the Security connection string name and the example
            // application name.
            provider.Initialize("", new NameValueCollection { { "connectionStringName", "Security" }, { "applicationName", "Lannera.Afx.Example" } });
            var properties = new SettingsPropertyCollection();
            // DeclaredOnly keeps only the properties UserProfile declares itself, leaving out
            // inherited ones.
            foreach (var property in typeof(UserProfile).GetProperties(BindingFlags.Public | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                properties.Add(new SettingsProperty(property.Name) { PropertyType = property.PropertyType, Provider = provider, SerializeAs = SettingsSerializeAs.ProviderSpecific });
            }
            // The context supplies the user name and authentication flag the provider reads.
            var context = new SettingsContext { { "UserName", userName }, { "IsAuthenticated", true } };
            return provider.GetPropertyValues(context, properties);
        }

        [Fact]
        public void ProfileIsFilledForAKnownUser()
        {
            var profile = Profile("ada@example.local");
            Assert.Equal(1L, profile["UserID"].PropertyValue);
            Assert.Equal("ada@example.local", profile["Email"].PropertyValue);
            Assert.Equal("Ada", profile["FirstName"].PropertyValue);
            Assert.Equal("Lovelace", profile["LastName"].PropertyValue);
            Assert.Equal("Ada Lovelace", profile["FullName"].PropertyValue);
            Assert.Equal(false, profile["IsPasswordExpired"].PropertyValue);
            // Roles holds role IDs, Settings name-value pairs, WorkflowBuddies pairs of IDs, and
            // Securables per-item read and edit rights.
            Assert.Equal(new[] { 1, 2 }, profile["Roles"].PropertyValue);
            Assert.Equal("dark", ((NameValueCollection)profile["Settings"].PropertyValue)["Theme"]);
            Assert.Equal(new KeyValuePair<long, long>(5, 2), ((List<KeyValuePair<long, long>>)profile["WorkflowBuddies"].PropertyValue).Single());
            var securable = ((IEnumerable<UserProfile.Securable>)profile["Securables"].PropertyValue).Single(s => s.SecurableID == 11);
            Assert.True(securable.CanRead);
            Assert.False(securable.CanEdit);

            Assert.Equal(true, Profile("bob@example.local")["IsPasswordExpired"].PropertyValue);
        }

        [Fact]
        public void ProfileHasDefaultsForAnUnknownUser()
        {
            var profile = Profile("nobody@example.local");
            // An unknown user gets 0 or false for value-type properties and null for reference
            // ones.
            Assert.Equal(0L, profile["UserID"].PropertyValue);
            Assert.Null(profile["Email"].PropertyValue);
            Assert.Equal(false, profile["IsPasswordExpired"].PropertyValue);
            Assert.Null(profile["Securables"].PropertyValue);
        }
    }
}
