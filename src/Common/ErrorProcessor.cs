using System;
using System.IO;

namespace CalvaZa.Common
{
    /// <summary>
    /// Writes the errors that the library catches to Error.log.
    /// </summary>
    public class ErrorProcessor
    {
        /// <summary>
        /// Appends one entry (time, the note, the exception's type, message and stack trace) to
        /// Error.log in the application's base directory. A failure to write is swallowed, since
        /// every caller is already inside a catch.
        /// </summary>
        public static void sfWriteErrorLog(Exception caught, string note)
        {
            try
            {
                string l_Entry = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") + " " + note + Environment.NewLine
                    + caught.GetType().FullName + ": " + caught.Message + Environment.NewLine
                    + caught.StackTrace + Environment.NewLine + Environment.NewLine;
                File.AppendAllText(Path.Combine(AppContext.BaseDirectory, "Error.log"), l_Entry);
            }
            catch
            {
            }
        }
    }
}
