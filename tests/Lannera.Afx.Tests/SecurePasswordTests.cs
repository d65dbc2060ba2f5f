/*
 * Fixes SecurePassword's scheme: Base64 SHA-1 over password and salt joined, random Base64 salts,
 * and challenge credentials that hash the salted hash again with the challenge.
 */
using System;
using System.Xml.Linq;
using Lannera.Afx.Security;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class SecurePasswordTests
    {
        [Fact]
        public void HashIsBase64Sha1OfPasswordAndSalt()
        {
            Assert.Equal("W6fj7Bn6Zy0XqzBWpTtzM59bl3z=", SecurePassword.Hash("password"));
            // Password and salt are concatenated before hashing, so "pass" plus "word" equals
            // "password".
            Assert.Equal(SecurePassword.Hash("password"), SecurePassword.Hash("pass", "word"));
        }

        [Fact]
        public void SaltsAreRandomBytesOfTheGivenSize()
        {
            // Without a size the salt is 7 random bytes.
            Assert.Equal(7, Convert.FromBase64String(SecurePassword.CreateSalt()).Length);
            Assert.Equal(16, Convert.FromBase64String(SecurePassword.CreateSalt(16)).Length);
            Assert.NotEqual(SecurePassword.CreateSalt(16), SecurePassword.CreateSalt(16));
        }

        [Fact]
        public void SecureCredentialsObfuscateTheHashedPassword()
        {
            var token = XElement.Parse("<Token Salt='s' Challenge='c' />");

            // Base64 SHA-1 of (SHA-1(SHA-1("pw") + "s") + "c")
            Assert.Equal("3EOQ4mI728UF+wo2QI45TY/4mCQ=", SecurePassword.CreateSecureCredentials(token, "pw"));
            Assert.Equal(SecurePassword.Hash(SecurePassword.Hash("pw", "s"), "c"), SecurePassword.Obfuscate("pw", "s", "c"));
        }

        [Theory]
        [InlineData("<Token Challenge='c' />")]
        [InlineData("<Token Salt='s' />")]
        public void TokenWithoutSaltOrChallengeGivesNull(string token)
        {
            // A token missing either attribute gives null rather than an exception.
            Assert.Null(SecurePassword.CreateSecureCredentials(XElement.Parse(token), "pw"));
        }
    }
}
