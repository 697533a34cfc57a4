using System;

namespace CalvaZa.Globals
{
    /// <summary>
    /// Settings of the site that uses the library.
    /// </summary>
    public class SiteInfo
    {
        /// <summary>
        /// Connection string of the site database; the caller sets it at start-up.
        /// </summary>
        public static string dbConnection;
    }
}
