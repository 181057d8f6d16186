// Part of the SQL Server stand-in (see Program.cs): finds the PRINT statements of a batch whose
// argument is a single string literal ('...' or N'...', with '' for a quote) and returns their
// texts, which the stand-in sends back as informational messages. Comments, string literals and
// quoted identifiers are skipped so that a PRINT inside them does not count. No other SQL is
// interpreted; a PRINT of anything but one literal (a variable, an expression) yields nothing.

using System;
using System.Collections.Generic;
using System.Text;

namespace SqlServerStub
{
    internal static class PrintStatements
    {
        internal struct Print
        {
            public string Message;
            public int Line; // 1-based line of the PRINT keyword in the batch
        }

        public static List<Print> Find(string sql)
        {
            var result = new List<Print>();
            var i = 0;
            while (i < sql.Length)
            {
                var c = sql[i];
                if (StartsComment(sql, i))
                {
                    i = SkipComment(sql, i);
                }
                else if (c == '\'')
                {
                    i = ReadLiteral(sql, i, out _);
                }
                else if (c == '"' || c == '[')
                {
                    i = SkipQuotedIdentifier(sql, i);
                }
                else if (IsWordChar(c))
                {
                    var start = i;
                    while (i < sql.Length && IsWordChar(sql[i]))
                        i++;
                    if (string.Compare(sql, start, "PRINT", 0, 5, StringComparison.OrdinalIgnoreCase) == 0 && i - start == 5)
                    {
                        var j = SkipBlanks(sql, i);
                        if (j < sql.Length && (sql[j] == 'N' || sql[j] == 'n') && j + 1 < sql.Length && sql[j + 1] == '\'')
                            j++;
                        if (j < sql.Length && sql[j] == '\'')
                        {
                            var end = ReadLiteral(sql, j, out var message);
                            var next = SkipBlanks(sql, end);
                            if (message != null && (next >= sql.Length || sql[next] != '+'))
                                result.Add(new Print { Message = message, Line = LineOf(sql, start) });
                            i = end;
                        }
                    }
                }
                else
                {
                    i++;
                }
            }
            return result;
        }

        private static bool IsWordChar(char c) => char.IsLetterOrDigit(c) || c == '_' || c == '@' || c == '#' || c == '$';

        private static bool StartsComment(string sql, int i) =>
            i + 1 < sql.Length && ((sql[i] == '-' && sql[i + 1] == '-') || (sql[i] == '/' && sql[i + 1] == '*'));

        /// <summary>Skips a -- comment to the end of its line, or a /* */ comment (which may nest).</summary>
        private static int SkipComment(string sql, int i)
        {
            if (sql[i] == '-')
            {
                while (i < sql.Length && sql[i] != '\n')
                    i++;
                return i;
            }

            var depth = 0;
            while (i < sql.Length)
            {
                if (i + 1 < sql.Length && sql[i] == '/' && sql[i + 1] == '*') { depth++; i += 2; }
                else if (i + 1 < sql.Length && sql[i] == '*' && sql[i + 1] == '/') { depth--; i += 2; if (depth == 0) return i; }
                else i++;
            }
            return i;
        }

        private static int SkipBlanks(string sql, int i)
        {
            while (i < sql.Length)
            {
                if (char.IsWhiteSpace(sql[i])) i++;
                else if (StartsComment(sql, i)) i = SkipComment(sql, i);
                else break;
            }
            return i;
        }

        /// <summary>Reads the literal starting at the quote at <paramref name="i"/>; value is null if it is not closed.</summary>
        private static int ReadLiteral(string sql, int i, out string value)
        {
            var text = new StringBuilder();
            i++;
            while (i < sql.Length)
            {
                if (sql[i] == '\'')
                {
                    if (i + 1 < sql.Length && sql[i + 1] == '\'')
                    {
                        text.Append('\'');
                        i += 2;
                        continue;
                    }
                    value = text.ToString();
                    return i + 1;
                }
                text.Append(sql[i]);
                i++;
            }
            value = null;
            return i;
        }

        private static int SkipQuotedIdentifier(string sql, int i)
        {
            var close = sql[i] == '[' ? ']' : '"';
            i++;
            while (i < sql.Length)
            {
                if (sql[i] == close)
                {
                    if (i + 1 < sql.Length && sql[i + 1] == close) { i += 2; continue; }
                    return i + 1;
                }
                i++;
            }
            return i;
        }

        private static int LineOf(string sql, int index)
        {
            var line = 1;
            for (var k = 0; k < index; k++)
                if (sql[k] == '\n')
                    line++;
            return line;
        }
    }
}
