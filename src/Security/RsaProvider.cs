/*
 * Generates RSA key pairs and encrypts or decrypts with RSACryptoServiceProvider. Keys come as CSP
 * blobs, either raw or base64, or as the RSAKeyValue XML that ExportParameters writes. The blob
 * and base64 paths use OAEP padding, while the XML paths use PKCS#1 v1.5 padding, so ciphertext
 * can only be decrypted through the matching path. The encrypt and decrypt methods build a new
 * provider per call and clear it afterwards. String input is UTF-8 encoded before encryption, and
 * ciphertext is carried as base64.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;

namespace Lannera.Afx.Security
{
    public static class RsaProvider
    {
        /// <summary>
        /// Imports a public or private CSP blob into a new provider; the caller owns the returned
        /// object and must clear or dispose it.
        /// </summary>
        public static RSACryptoServiceProvider GetKeyAlgorithm(byte[] keyBlob)
        {
            var algorithm = new RSACryptoServiceProvider();
            algorithm.ImportCspBlob(keyBlob);

            return algorithm;
        }

        public static RSACryptoServiceProvider GetKeyAlgorithm(string keyXml)
        {
            var algorithm = new RSACryptoServiceProvider();
            // Each parameter element is optional and is base64-decoded when present, so XML with
            // only Modulus and Exponent yields a public key that can encrypt but not decrypt.
            XElement element = XElement.Parse(keyXml);
            RSAParameters rsaParameters = new RSAParameters();

            string value;

            if ((value = GetValue(element, "Modulus")) != null)
                rsaParameters.Modulus = Convert.FromBase64String(value);

            if ((value = GetValue(element, "Exponent")) != null)
                rsaParameters.Exponent = Convert.FromBase64String(value);

            if ((value = GetValue(element, "P")) != null)
                rsaParameters.P = Convert.FromBase64String(value);

            if ((value = GetValue(element, "Q")) != null)
                rsaParameters.Q = Convert.FromBase64String(value);

            if ((value = GetValue(element, "DP")) != null)
                rsaParameters.DP = Convert.FromBase64String(value);

            if ((value = GetValue(element, "DQ")) != null)
                rsaParameters.DQ = Convert.FromBase64String(value);

            if ((value = GetValue(element, "InverseQ")) != null)
                rsaParameters.InverseQ = Convert.FromBase64String(value);

            if ((value = GetValue(element, "D")) != null)
                rsaParameters.D = Convert.FromBase64String(value);

            algorithm.ImportParameters(rsaParameters);

            return algorithm;
        }

        /// <summary>
        /// Returns null when the direct child element is absent, which is distinct from an element
        /// with empty text.
        /// </summary>
        static string GetValue(XElement parent, string name)
        {
            XElement element = parent.Element(name);
            return element == null ? null : element.Value;

        }

        public static string CreateKeys(out byte[] publicKey, out byte[] privateKey)
        {
            // A 2048-bit key has a 256-byte modulus; the public blob omits the private parameters
            // and the private blob contains them.
            var algorithm = new RSACryptoServiceProvider(2048);
            publicKey = algorithm.ExportCspBlob(false);
            privateKey = algorithm.ExportCspBlob(true);

            // We can decrypt with the private key from this string.  
            // We can also encrypt using an algorithm initialised with this keystring.  

            return ExportParameters(algorithm, true);
        }

        public static string CreateKeys(out string publicKey, out string privateKey)
        {
            var result = CreateKeys(out byte[] publicKeyBlob, out byte[] privateKeyBlob);
            // Base64 forms of the blobs, as the string overloads of Encrypt and Decrypt expect.
            publicKey = Convert.ToBase64String(publicKeyBlob);
            privateKey = Convert.ToBase64String(privateKeyBlob);

            return result;
        }

        public static string ExportParameters(RSACryptoServiceProvider rsa, bool includePrivateParameters)
        {
            // Writes the key as RSAKeyValue XML using the element names GetKeyAlgorithm(string)
            // reads; with includePrivateParameters false, only Modulus and Exponent are written.
            RSAParameters parameters = rsa.ExportParameters(includePrivateParameters);

            StringBuilder sb = new StringBuilder();
            sb.AppendLine("<?xml version=\"1.0\" encoding=\"utf-8\" ?>");
            sb.AppendLine("<RSAKeyValue>");
            sb.AppendFormat("    <Modulus>{0}</Modulus>{1}", Convert.ToBase64String(parameters.Modulus), Environment.NewLine);
            sb.AppendFormat("    <Exponent>{0}</Exponent>{1}", Convert.ToBase64String(parameters.Exponent), Environment.NewLine);

            if (includePrivateParameters)
            {
                sb.AppendFormat("    <P>{0}</P>{1}", Convert.ToBase64String(parameters.P), Environment.NewLine);
                sb.AppendFormat("    <Q>{0}</Q>{1}", Convert.ToBase64String(parameters.Q), Environment.NewLine);
                sb.AppendFormat("    <DP>{0}</DP>{1}", Convert.ToBase64String(parameters.DP), Environment.NewLine);
                sb.AppendFormat("    <DQ>{0}</DQ>{1}", Convert.ToBase64String(parameters.DQ), Environment.NewLine);
                sb.AppendFormat("    <InverseQ>{0}</InverseQ>{1}", Convert.ToBase64String(parameters.InverseQ), Environment.NewLine);
                sb.AppendFormat("    <D>{0}</D>{1}", Convert.ToBase64String(parameters.D), Environment.NewLine);
            }

            sb.AppendLine("</RSAKeyValue>");

            return sb.ToString();
        }

        public static byte[] Encrypt(byte[] publicKey, byte[] data)
        {
            var rsaCryptoService = GetKeyAlgorithm(publicKey);
            // OAEP padding (true) uses SHA-1 here, so with a 2048-bit key the input can be at most
            // 256 - 2*20 - 2 = 214 bytes.
            var result = rsaCryptoService.Encrypt(data, true);

            rsaCryptoService.Clear();
            return result;
        }

        public static string Encrypt(string publicKey, string plainText)
        {
            var keyBytes = Convert.FromBase64String(publicKey);
            // Text is encoded as UTF-8 before encryption, and the ciphertext is returned as
            // base64.
            var textBytes = Encoding.UTF8.GetBytes(plainText);
            var cipher = Encrypt(keyBytes, textBytes);

            return Convert.ToBase64String(cipher);
        }

        public static string EncryptXml(string publicKeyXml, string plainText)
        {
            var rsaCryptoService = GetKeyAlgorithm(publicKeyXml);
            var textBytes = Encoding.UTF8.GetBytes(plainText);

            // PKCS#1 v1.5 padding (false), unlike the blob overloads: with a 2048-bit key the
            // input limit is 256 - 11 = 245 bytes, and the result decrypts only through
            // DecryptXml.
            var result = rsaCryptoService.Encrypt(textBytes, false);

            rsaCryptoService.Clear();
            return Convert.ToBase64String(result);
        }

        public static byte[] Decrypt(byte[] privateKey, byte[] encryptedData)
        {
            var rsaCryptoService = GetKeyAlgorithm(privateKey);

            // Uses OAEP to match Encrypt(byte[], byte[]); decryption fails for ciphertext made
            // with EncryptXml's padding.
            var result = rsaCryptoService.Decrypt(encryptedData, true);

            rsaCryptoService.Clear();
            return result;
        }

        public static string Decrypt(string privateKey, string cipher)
        {
            // Both the key and the cipher arrive as base64 text.
            var keyBytes = Convert.FromBase64String(privateKey);
            var cipherBytes = Convert.FromBase64String(cipher);

            byte[] decryptedBytes = Decrypt(keyBytes, cipherBytes);

            if (decryptedBytes == null)
                return null;

            return Encoding.UTF8.GetString(decryptedBytes);
        }

        public static string DecryptXml(string privateKeyXml, string cipher)
        {
            var rsaCryptoService = GetKeyAlgorithm(privateKeyXml);

            var cipherBytes = Convert.FromBase64String(cipher);
            // PKCS#1 v1.5 padding, matching EncryptXml.
            var decryptedBytes = rsaCryptoService.Decrypt(cipherBytes, false);

            rsaCryptoService.Clear();

            if (decryptedBytes == null)
                return null;

            return Encoding.UTF8.GetString(decryptedBytes);
        }

    }
}
