// Stand-in for the reader library (namespace microsensys.DevTools.Converter): written from the
// evaluation tool's calls, not the maker's code. See README.md.
using System.Text;

namespace microsensys.DevTools.Converter
{
    public static class ASCII
    {
        /// <summary>
        /// One character a byte.
        /// </summary>
        public static string FromByteArray(byte[] _bytes)
        {
            StringBuilder l_Text = new StringBuilder(_bytes.Length);
            foreach (byte b in _bytes)
            {
                l_Text.Append((char)b);
            }
            return l_Text.ToString();
        }
    }

    public static class HEXString
    {
        /// <summary>
        /// Two upper-case hex digits a byte, no separators.
        /// </summary>
        public static string FromByteArray(byte[] _bytes)
        {
            StringBuilder l_Text = new StringBuilder(_bytes.Length * 2);
            foreach (byte b in _bytes)
            {
                l_Text.Append(b.ToString("X2"));
            }
            return l_Text.ToString();
        }
    }
}
