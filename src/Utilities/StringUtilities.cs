namespace Lannera.Afx.Utilities
{
    using System.Globalization;
    using System.Text;

    /// <summary>
    /// StringUtilities
    /// </summary>
    public static class StringUtilities
    {
        /// <summary>
        /// Characters used for hex output
        /// </summary>
        private const string HexDigits = "0123456789ABCDEF";

        /// <summary>
        /// Converts a hex string to a byte array.
        /// </summary>
        /// <param name="s">The hex string.</param>
        /// <returns>The bytes represented by the hex string.</returns>
        public static byte[] HexStringToByteArray(string s)
        {
            var bytes = new byte[s.Length / 2];

            for (int index = 0; index < bytes.Length; index++)
            {
                bytes[index] = (byte)int.Parse(s.Substring(index * 2, 2), NumberStyles.HexNumber);
            }

            return bytes;
        }

        /// <summary>
        /// Converts a byte array to an upper case hex string.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns>The hex string, or null if the buffer is null or empty.</returns>
        public static string ByteArrayToHexString(byte[] buffer)
        {
            if (buffer == null || buffer.Length == 0)
            {
                return null;
            }

            var builder = new StringBuilder(buffer.Length * 2);

            foreach (byte value in buffer)
            {
                builder.Append(HexDigits[(value >> 4) & 0x0F]);
                builder.Append(HexDigits[value & 0x0F]);
            }

            return builder.ToString();
        }

        /// <summary>
        /// Converts a string to a byte array using Unicode encoding.
        /// </summary>
        /// <param name="s">The string.</param>
        /// <returns>The encoded bytes.</returns>
        public static byte[] StringToByteArray(string s)
        {
            return Encoding.Unicode.GetBytes(s);
        }

        /// <summary>
        /// Converts a Unicode encoded byte array to a string.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <returns>The decoded string.</returns>
        public static string ByteArrayToString(byte[] buffer)
        {
            return Encoding.Unicode.GetString(buffer);
        }
    }
}
