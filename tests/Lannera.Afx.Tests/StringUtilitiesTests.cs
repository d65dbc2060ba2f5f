/*
 * Xunit tests of StringUtilities conversions: hex parsing accepts mixed case while formatting
 * emits uppercase, null or empty arrays format to null, and text encodes as two bytes per
 * character, low byte first, then decodes back unchanged.
 */
using Lannera.Afx.Utilities;
using Xunit;

namespace Lannera.Afx.Tests
{
    public class StringUtilitiesTests
    {
        [Fact]
        public void HexRoundTrips()
        {
            var bytes = StringUtilities.HexStringToByteArray("00a1FF7e");

            Assert.Equal(new byte[] { 0x00, 0xA1, 0xFF, 0x7E }, bytes);
            Assert.Equal("00A1FF7E", StringUtilities.ByteArrayToHexString(bytes));
        }

        [Theory]
        [InlineData(null)]
        [InlineData(new byte[0])]
        public void NoBytesGiveNullHex(byte[] bytes)
        {
            Assert.Null(StringUtilities.ByteArrayToHexString(bytes));
        }

        [Fact]
        public void TextRoundTripsAsUtf16()
        {
            var bytes = StringUtilities.StringToByteArray("Aé");

            // 'A' is 0x41 and 'é' is U+00E9, each followed by a zero high byte.
            Assert.Equal(new byte[] { 0x41, 0, 0xE9, 0 }, bytes);
            Assert.Equal("Aé", StringUtilities.ByteArrayToString(bytes));
        }
    }
}
