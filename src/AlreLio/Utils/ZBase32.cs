using System.Collections.Generic;
using System.Text;

namespace AlreLio.Utils
{
    /// <summary>
    /// z-base-32: five bits a character, most significant first, in a lowercase alphabet made to
    /// be read aloud. The last character is padded with zero bits.
    /// </summary>
    public static class ZBase32
    {
        const string Alphabet = "ybndrfg8ejkmcpqxot1uwisza345h769";

        public static string Encode(byte[] data)
        {
            var result = new StringBuilder();
            int buffer = 0, bits = 0;
            foreach (byte b in data)
            {
                buffer = (buffer << 8) | b;
                bits += 8;
                while (bits >= 5)
                {
                    bits -= 5;
                    result.Append(Alphabet[(buffer >> bits) & 31]);
                }
            }
            if (bits > 0)
                result.Append(Alphabet[(buffer << (5 - bits)) & 31]);
            return result.ToString();
        }

        /// <summary>
        /// Trailing bits that do not fill a byte are dropped.
        /// </summary>
        public static byte[] Decode(string text)
        {
            var result = new List<byte>();
            int buffer = 0, bits = 0;
            foreach (char c in text)
            {
                buffer = (buffer << 5) | Alphabet.IndexOf(c);
                bits += 5;
                if (bits >= 8)
                {
                    bits -= 8;
                    result.Add((byte)(buffer >> bits));
                }
            }
            return result.ToArray();
        }
    }
}
