/*
 * Holds an assembly's name, raw bytes and loaded Assembly object, plus a helper that turns a hex
 * string into bytes.
 */
#pragma warning disable 1591

using System.Reflection;

namespace prileto_net
{
    internal class CQuadAssembly
    {
        internal string myAssemblyName;
        internal byte[] myAssemblyData;
        internal Assembly myAssembly;

        /// <summary>
        /// Reads two hex digits per output byte, so "0aFF" becomes { 0x0A, 0xFF }; the text must
        /// have an even length.
        /// </summary>
        private static byte[] stringToByteArray(string text)
        {
            byte[] bytes = new byte[text.Length / 2];
            for (int i = 0; i < text.Length; i += 2)
                bytes[i / 2] = byte.Parse(text[i].ToString() + text[i + 1].ToString(),
                                          System.Globalization.NumberStyles.HexNumber);
            return bytes;
        }
    }
}
