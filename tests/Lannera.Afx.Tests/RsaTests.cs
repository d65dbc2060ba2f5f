/*
 * Round-trips data through RsaProvider with keys as byte blobs, Base64 strings and XML, and checks
 * that the public key alone cannot decrypt. CreateKeys with byte arrays also returns the private
 * key as XML, which must equal the export of the private blob.
 */
using System.Security.Cryptography;
using System.Text;
using System.Xml.Linq;
using Lannera.Afx.Security;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class RsaTests
    {
        [Fact]
        public void BlobKeysRoundTrip()
        {
            RsaProvider.CreateKeys(out byte[] publicKey, out byte[] privateKey);
            var data = Encoding.UTF8.GetBytes("secret");
            // Generated keys are 2048 bits.
            Assert.Equal(2048, RsaProvider.GetKeyAlgorithm(privateKey).KeySize);

            var cipher = RsaProvider.Encrypt(publicKey, data);

            Assert.Equal(data, RsaProvider.Decrypt(privateKey, cipher));
            // Decryption needs the private part, so the public blob throws.
            Assert.Throws<CryptographicException>(() => RsaProvider.Decrypt(publicKey, cipher));
        }

        [Fact]
        public void Base64KeysRoundTrip()
        {
            RsaProvider.CreateKeys(out string publicKey, out string privateKey);

            var cipher = RsaProvider.Encrypt(publicKey, "pässword");

            Assert.Equal("pässword", RsaProvider.Decrypt(privateKey, cipher));
        }

        [Fact]
        public void XmlKeysRoundTripAndMatchTheBlobs()
        {
            var privateXml = RsaProvider.CreateKeys(out byte[] publicKey, out byte[] privateKey);
            var publicXml = RsaProvider.ExportParameters(RsaProvider.GetKeyAlgorithm(publicKey), false);

            // The public export leaves out the private exponent D.
            Assert.Null(XElement.Parse(publicXml).Element("D"));
            Assert.Equal(privateXml, RsaProvider.ExportParameters(RsaProvider.GetKeyAlgorithm(privateKey), true));

            var cipher = RsaProvider.EncryptXml(publicXml, "secret");
            Assert.Equal("secret", RsaProvider.DecryptXml(privateXml, cipher));
            Assert.Throws<CryptographicException>(() => RsaProvider.DecryptXml(publicXml, cipher));
        }
    }
}
