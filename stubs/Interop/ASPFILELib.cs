// Stand-in for the COM component ASPFILELib, which can't be had here: only the members that
// Readonline calls, doing that work in plain .NET.
using System;
using System.IO;
using System.Text;

namespace ASPFILELib
{
    /// <summary>
    /// The component's file interface.
    /// </summary>
    public interface GetFile
    {
        /// <summary>
        /// The document type of a file fit for fast viewing, or "" for any other file.
        /// </summary>
        string GetDocLinearizedType(string fileName);
    }

    /// <summary>
    /// The component's file class.
    /// </summary>
    public class GetFileClass : GetFile
    {
        /// <summary>
        /// "PDF" for a linearized (fast-web-view) PDF, whose first kilobyte holds a /Linearized
        /// dictionary; "" for any other file. A missing file throws as file reading does.
        /// </summary>
        public string GetDocLinearizedType(string fileName)
        {
            byte[] l_Head = new byte[1024];
            int l_Length;
            using (FileStream l_Stream = File.OpenRead(fileName))
            {
                l_Length = l_Stream.ReadAtLeast(l_Head, l_Head.Length, false);
            }
            string l_Text = Encoding.Latin1.GetString(l_Head, 0, l_Length);
            return l_Text.StartsWith("%PDF-") && l_Text.Contains("/Linearized") ? "PDF" : "";
        }
    }
}
