// Stand-in for the COM component CODECONVERTOLEDBLib, which can't be had here: only the members
// that Readonline calls, doing that work in plain .NET.
using System;
using System.Text;

namespace CODECONVERTOLEDBLib
{
    /// <summary>
    /// The component's code conversion class.
    /// </summary>
    public class objectClass
    {
        /// <summary>
        /// The text's length in UTF-8 bytes.
        /// </summary>
        public int Getstrlen(string text)
        {
            return Encoding.UTF8.GetByteCount(text);
        }

        /// <summary>
        /// Each UTF-8 byte of the text plus key (mod 256), as two upper-case hex digits.
        /// </summary>
        public string EncodeN(string text, int key)
        {
            StringBuilder l_Result = new StringBuilder();
            foreach (byte l_Byte in Encoding.UTF8.GetBytes(text))
            {
                l_Result.Append(((l_Byte + key) & 0xFF).ToString("X2"));
            }
            return l_Result.ToString();
        }
    }
}
