// Part of the SQL Server stand-in (see Program.cs): not SQL Server, only what the library needs.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;

namespace SqlServerStandIn
{
    /// <summary>
    /// Splits T-SQL text into statements and rewrites each into SQLite's dialect, outside
    /// string literals only.
    /// </summary>
    internal static class SqlTranslator
    {
        public const string DateFormat = "%Y-%m-%d %H:%M:%f";
        static readonly Regex l_Token = new Regex(
            @"\s+|--[^\n]*|/\*.*?\*/|N?'(?:[^']|'')*'|\[(?:[^\]]|\]\])*\]|""[^""]*""|@@?\w+|\w+|<>|<=|>=|!=|.",
            RegexOptions.Singleline);

        public static List<string> Tokenize(string sql)
        {
            return l_Token.Matches(sql).Select(m => m.Value).ToList();
        }

        public static bool IsBlank(string token)
        {
            return char.IsWhiteSpace(token[0]) || token.StartsWith("--") || token.StartsWith("/*");
        }

        public static bool Is(string token, string word)
        {
            return string.Equals(token, word, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// An identifier without its [ ] or " " quotes.
        /// </summary>
        public static string Unquote(string token)
        {
            if (token.StartsWith("[")) return token.Substring(1, token.Length - 2).Replace("]]", "]");
            if (token.StartsWith("\"")) return token.Substring(1, token.Length - 2);
            return token;
        }

        static bool IsName(string token)
        {
            return char.IsLetter(token[0]) || token[0] == '_' || token[0] == '[' || token[0] == '"';
        }

        /// <summary>
        /// The statements of a batch, without blank tokens at either end. A statement ends at a
        /// ';' or where a SET statement follows without one (outside an UPDATE).
        /// </summary>
        public static List<List<string>> Split(string sql)
        {
            List<List<string>> l_Statements = new List<List<string>>();
            List<string> l_Current = new List<string>();
            int l_Depth = 0;
            foreach (string l_Token in Tokenize(sql))
            {
                if (l_Token == "(") l_Depth++;
                if (l_Token == ")") l_Depth--;
                // SQL Server needs no ';' between statements. This stub starts a new statement
                // only at a ';' or a top-level SET outside an UPDATE, so other unterminated
                // statements in one batch run together as one.
                bool l_SetStarts = Is(l_Token, "SET") && l_Depth == 0 && l_Current.Count > 0 && !Is(l_Current[0], "UPDATE");
                if (l_Token == ";" || l_SetStarts)
                {
                    if (l_Current.Count > 0) l_Statements.Add(l_Current);
                    l_Current = new List<string>();
                    if (l_Token == ";") continue;
                }
                if (l_Current.Count > 0 || !IsBlank(l_Token)) l_Current.Add(l_Token);
            }
            if (l_Current.Count > 0) l_Statements.Add(l_Current);
            foreach (List<string> l_Statement in l_Statements)
                while (IsBlank(l_Statement[l_Statement.Count - 1])) l_Statement.RemoveAt(l_Statement.Count - 1);
            return l_Statements;
        }

        /// <summary>
        /// The index of the ')' that closes the '(' at start.
        /// </summary>
        static int Close(List<string> tokens, int start)
        {
            int l_Depth = 0;
            for (int i = start; i < tokens.Count; i++)
            {
                if (tokens[i] == "(") l_Depth++;
                if (tokens[i] == ")" && --l_Depth == 0) return i;
            }
            throw new FormatException("Incorrect syntax: missing ')'.");
        }

        /// <summary>
        /// The index of the next token that is not blank, or tokens.Count.
        /// </summary>
        static int Next(List<string> tokens, int index)
        {
            while (index < tokens.Count && IsBlank(tokens[index])) index++;
            return index;
        }

        /// <summary>
        /// Splits tokens[start..end) at the commas outside parentheses.
        /// </summary>
        static List<List<string>> Items(List<string> tokens, int start, int end)
        {
            List<List<string>> l_Items = new List<List<string>> { new List<string>() };
            int l_Depth = 0;
            for (int i = start; i < end; i++)
            {
                if (tokens[i] == "(") l_Depth++;
                if (tokens[i] == ")") l_Depth--;
                if (tokens[i] == "," && l_Depth == 0) l_Items.Add(new List<string>());
                else l_Items[l_Items.Count - 1].Add(tokens[i]);
            }
            return l_Items;
        }

        /// <summary>
        /// For a SELECT, the type named by CAST(... AS type) for each select-list item written
        /// so, by position; null for other items.
        /// </summary>
        public static List<string> CastTypes(List<string> statement)
        {
            List<string> l_Types = new List<string>();
            if (!Is(statement[0], "SELECT")) return l_Types;
            int l_Start = Next(statement, 1), l_End = l_Start, l_Depth = 0;
            if (Is(statement[l_Start], "TOP")) l_Start = l_End = Next(statement, Next(statement, l_Start + 1) + 1);
            for (; l_End < statement.Count && !(l_Depth == 0 && Is(statement[l_End], "FROM")); l_End++)
            {
                if (statement[l_End] == "(") l_Depth++;
                if (statement[l_End] == ")") l_Depth--;
            }
            foreach (List<string> l_Item in Items(statement, l_Start, l_End))
            {
                List<string> l_Words = l_Item.Where(t => !IsBlank(t)).ToList();
                string l_Type = null;
                if (l_Words.Count > 3 && Is(l_Words[0], "CAST") && l_Words[1] == "(")
                {
                    int l_Close = Close(l_Words, 1);
                    if (Is(l_Words[l_Close - 2], "AS")) l_Type = l_Words[l_Close - 1];
                }
                l_Types.Add(l_Type);
            }
            return l_Types;
        }

        /// <summary>
        /// Rewrites one statement for SQLite. Databases named by three-part names go into
        /// databases; usesSysindexes tells that sys.sysindexes is read.
        /// </summary>
        public static string Translate(List<string> statement, List<string> databases, out bool usesSysindexes)
        {
            usesSysindexes = false;
            string l_Limit = "";
            if (Is(statement[0], "SELECT"))
            {
                int l_Top = Next(statement, 1);
                if (l_Top < statement.Count && Is(statement[l_Top], "TOP"))
                {
                    int l_Count = Next(statement, l_Top + 1);
                    // Only the single token after TOP is taken as the count. TOP (n) and TOP n
                    // PERCENT, which SQL Server accepts, do not become a working LIMIT here.
                    l_Limit = " LIMIT " + statement[l_Count];
                    statement = statement.Take(l_Top).Concat(statement.Skip(l_Count + 1)).ToList();
                }
            }
            return Translate(statement, 0, statement.Count, databases, ref usesSysindexes) + l_Limit;
        }

        static string Translate(List<string> tokens, int start, int end, List<string> databases, ref bool usesSysindexes)
        {
            List<string> l_Out = new List<string>();
            for (int i = start; i < end; i++)
            {
                string l_Token = tokens[i];
                int l_Open = Next(tokens, i + 1);
                bool l_Call = l_Open < end && tokens[l_Open] == "(";
                if (l_Token.StartsWith("N'"))
                    l_Out.Add(l_Token.Substring(1));
                else if (Is(l_Token, "@@IDENTITY"))
                    l_Out.Add("last_insert_rowid()");
                else if (Is(l_Token, "ISNULL") && l_Call)
                    l_Out.Add("IFNULL");
                else if (Is(l_Token, "GETDATE") && l_Call)
                {
                    // SQL Server's GETDATE returns a datetime; here it gives the local time as
                    // text in DateFormat.
                    l_Out.Add("strftime('" + DateFormat + "','now','localtime')");
                    i = Close(tokens, l_Open);
                }
                else if (Is(l_Token, "DATEADD") && l_Call)
                {
                    int l_Close = Close(tokens, l_Open);
                    List<List<string>> l_Args = Items(tokens, l_Open + 1, l_Close);
                    string l_Part = l_Args[0].Single(t => !IsBlank(t)).ToLowerInvariant();
                    // The date part gets an 's' appended to form a SQLite modifier, so day becomes
                    // days. SQL Server's abbreviations such as dd would become dds, which is not a
                    // SQLite modifier.
                    l_Out.Add("strftime('" + DateFormat + "'," + Translate(l_Args[2], 0, l_Args[2].Count, databases, ref usesSysindexes)
                        + ",(" + Translate(l_Args[1], 0, l_Args[1].Count, databases, ref usesSysindexes) + ")||' " + l_Part + "s')");
                    i = l_Close;
                }
                else if (Is(l_Token, "IDENTITY") && l_Call)
                {
                    // "int IDENTITY(1,1) PRIMARY KEY" becomes SQLite's own auto-numbered key.
                    while (IsBlank(l_Out[l_Out.Count - 1])) l_Out.RemoveAt(l_Out.Count - 1);
                    // The seed and increment inside IDENTITY(...) are dropped, so SQLite's own
                    // numbering applies whatever they are, unlike SQL Server.
                    l_Out[l_Out.Count - 1] = "INTEGER PRIMARY KEY AUTOINCREMENT";
                    i = Close(tokens, l_Open);
                    int l_Key = Next(tokens, i + 1);
                    if (l_Key + 2 < end && Is(tokens[l_Key], "PRIMARY") && Is(tokens[Next(tokens, l_Key + 1)], "KEY")) i = Next(tokens, l_Key + 1);
                }
                else if (IsName(l_Token) && i + 2 < end && tokens[i + 1] == ".")
                {
                    string l_Schema = Unquote(l_Token);
                    if (i + 4 < end && tokens[i + 3] == "." && IsName(tokens[i + 2]))
                    {
                        // [db].[dbo].[table]: the database is attached under its own name.
                        databases.Add(l_Schema);
                        l_Out.Add(l_Token + "." + tokens[i + 4]);
                        i += 4;
                    }
                    else if (Is(l_Schema, "dbo"))
                    {
                        // Only dbo is dropped. Any other two-part name apart from sys.sysindexes
                        // passes on unchanged, and SQLite reads its first part as a database name.
                        i += 1;
                    }
                    else if (Is(l_Schema, "sys") && Is(Unquote(tokens[i + 2]), "sysindexes"))
                    {
                        usesSysindexes = true;
                        l_Out.Add("temp.sysindexes");
                        i += 2;
                    }
                    else l_Out.Add(l_Token);
                }
                else l_Out.Add(l_Token);
            }
            return string.Concat(l_Out);
        }
    }
}
