using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Lannera.Afx.Security
{
    public static class SecurePassword
    {
        // Hash the plain text string
        public static string Hash(string password)
        {
            using (var algorithm = new SHA1Managed())
                return Convert.ToBase64String(algorithm.ComputeHash(Encoding.UTF8.GetBytes(password)));
        }

        public static string Hash(string password, string salt)
        {
            return Hash(password + salt);
        }

        public static string CreateSalt()
        {
            return CreateSalt(7);
        }

        /// <summary>
        /// Random bytes from RNGCryptoServiceProvider, base64-encoded; the default of 7 bytes gives
        /// a 12-character string ending in one "=".
        /// </summary>
        public static string CreateSalt(int size)
        {
            var cryptoService = new RNGCryptoServiceProvider();
            var buffer = new byte[size];
            cryptoService.GetBytes(buffer);
            return Convert.ToBase64String(buffer);
        }

        public static string Obfuscate(string password, string salt, string challenge)
        {
            var hashedPassword = Hash(password, salt);
            return Hash(hashedPassword, challenge);
        }

        public static string CreateSecureCredentials(XElement challengeToken, string password)
        {
            var salt = challengeToken.Attribute("Salt");
            var challenge = challengeToken.Attribute("Challenge");

            // A token missing its Salt or Challenge attribute yields null instead of credentials.
            if (salt == null || challenge == null)
                return null;

            var hashedPassword = Hash(password);
            return Obfuscate(hashedPassword, salt.Value, challenge.Value);
        }
    }
}
