using System;

namespace CalvaZa.Common
{
    /// <summary>
    /// String helpers for building T-SQL text.
    /// </summary>
    public class StrHelper
    {
        /// <summary>
        /// The value as a T-SQL string literal: in single quotes, each single quote doubled,
        /// e.g. O'Brien gives 'O''Brien'.
        /// </summary>
        public static string sfGetSqlString(string value)
        {
            return "'" + value.Replace("'", "''") + "'";
        }
    }
}
