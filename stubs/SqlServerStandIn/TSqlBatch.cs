// Stand-in for Microsoft SQL Server: runs a T-SQL batch, as the project's files write it, on SQLite.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class TSqlBatch
    {
        private static readonly Regex Dbo = new Regex(@"(\[dbo\]|\bdbo)\.", RegexOptions.IgnoreCase);
        private static readonly Regex GuidLiteral = new Regex(@"\b[0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12}\b");
        private static readonly Regex DeleteWithoutFrom = new Regex(@"^DELETE\s+(?!FROM\b)", RegexOptions.IgnoreCase);
        private static readonly Regex TokenPattern = new Regex(@"'(?:[^']|'')*'|\[[^\]]*\]|\w+|\S");
        private static readonly HashSet<string> StatementStarts = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
        {
            "SELECT", "UPDATE", "INSERT", "DELETE", "IF", "BEGIN", "END", "ELSE"
        };

        private class Result
        {
            public List<string> Columns;
            public List<string[]> Rows;
            public long Count;
        }

        private readonly SqliteConnection db;
        private readonly List<Result> results = new List<Result>();
        private string sql;
        private List<Match> tokens;
        private int pos;

        public TSqlBatch(SqliteConnection db)
        {
            this.db = db;
        }

        public void Execute(string text, TdsWriter reply)
        {
            // The dbo. prefixes are dropped because SQLite would read them as a database name.
            // GUID literals are uppercased because SQLite compares text case by case, while SQL
            // Server compares uniqueidentifier values without regard to case.
            sql = GuidLiteral.Replace(Dbo.Replace(text, ""), m => m.Value.ToUpperInvariant());
            tokens = TokenPattern.Matches(sql).ToList();
            string error = null;
            try
            {
                while (pos < tokens.Count)
                {
                    Statement(true);
                }
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            for (int i = 0; i < results.Count; i++)
            {
                Result result = results[i];
                int status = 0x10 | (i < results.Count - 1 || error != null ? 0x01 : 0);
                if (result.Columns == null)
                {
                    reply.Done(0xFD, status, 0xC5, result.Count);
                    continue;
                }
                reply.ColumnMetadata(result.Columns);
                foreach (string[] row in result.Rows)
                {
                    reply.Row(row);
                }
                reply.Done(0xFD, status, 0xC1, result.Rows.Count);
            }
            if (error != null)
            {
                // Every error is reported as number 50000, and all statements after the first
                // failing one are skipped. SQL Server, by contrast, gives each error its own
                // number.
                reply.Error(50000, error);
                reply.Done(0xFD, 0x02, 0, 0);
            }
            else if (results.Count == 0)
            {
                reply.Done(0xFD, 0, 0, 0);
            }
        }

        // One statement, an IF [NOT] EXISTS (...) with its branches, or a BEGIN ... END block.
        private void Statement(bool run)
        {
            string word = tokens[pos].Value;
            if (word == ";")
            {
                pos++;
                return;
            }
            if (Is(word, "BEGIN"))
            {
                pos++;
                while (pos < tokens.Count && !Is(tokens[pos].Value, "END"))
                {
                    Statement(run);
                }
                if (pos == tokens.Count)
                {
                    throw new InvalidOperationException("Incorrect syntax: BEGIN without END.");
                }
                pos++;
                return;
            }
            if (Is(word, "IF"))
            {
                int start = pos + 1;
                pos = Scan(start);
                if (pos == start || pos == tokens.Count)
                {
                    throw new InvalidOperationException("Incorrect syntax near 'IF'.");
                }
                // The condition runs as a SQLite SELECT, so it must be valid SQLite as well as
                // T-SQL.
                bool condition = run && Convert.ToInt64(Scalar("SELECT " + Slice(start, pos))) != 0;
                Statement(run && condition);
                if (pos < tokens.Count && Is(tokens[pos].Value, "ELSE"))
                {
                    pos++;
                    Statement(run && !condition);
                }
                return;
            }
            if (Is(word, "END") || Is(word, "ELSE"))
            {
                throw new InvalidOperationException("Incorrect syntax near '" + word + "'.");
            }
            int begin = pos;
            pos = Scan(pos + 1);
            if (run)
            {
                results.Add(Run(DeleteWithoutFrom.Replace(Slice(begin, pos), "DELETE FROM ")));
            }
        }

        // The index of the next token that starts a statement outside parentheses.
        private int Scan(int i)
        {
            int depth = 0;
            for (; i < tokens.Count; i++)
            {
                string value = tokens[i].Value;
                if (value == "(")
                {
                    depth++;
                }
                else if (value == ")")
                {
                    depth--;
                }
                else if (depth == 0 && (value == ";" || StatementStarts.Contains(value)))
                {
                    break;
                }
            }
            return i;
        }

        private string Slice(int from, int to)
        {
            int start = tokens[from].Index;
            return sql.Substring(start, tokens[to - 1].Index + tokens[to - 1].Length - start);
        }

        private static bool Is(string token, string keyword)
        {
            return string.Equals(token, keyword, StringComparison.OrdinalIgnoreCase);
        }

        private object Scalar(string text)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = text;
                return command.ExecuteScalar();
            }
        }

        private Result Run(string statement)
        {
            using (SqliteCommand command = db.CreateCommand())
            {
                command.CommandText = statement;
                using (SqliteDataReader reader = command.ExecuteReader())
                {
                    Result result = new Result();
                    if (reader.FieldCount == 0)
                    {
                        while (reader.Read())
                        {
                        }
                        result.Count = reader.RecordsAffected;
                        return result;
                    }
                    result.Columns = new List<string>();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Columns.Add(reader.GetName(i));
                    }
                    result.Rows = new List<string[]>();
                    while (reader.Read())
                    {
                        string[] row = new string[reader.FieldCount];
                        for (int i = 0; i < row.Length; i++)
                        {
                            // Each value goes on as invariant text, with byte arrays as hex and
                            // doubles in round-trip form, and columns carry names only. SQL
                            // Server, by contrast, sends every column with its own type.
                            row[i] = reader.IsDBNull(i) ? null : Format(reader.GetValue(i));
                        }
                        result.Rows.Add(row);
                    }
                    return result;
                }
            }
        }

        private static string Format(object value)
        {
            if (value is byte[])
            {
                return Convert.ToHexString((byte[])value);
            }
            if (value is double)
            {
                return ((double)value).ToString("R", CultureInfo.InvariantCulture);
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
