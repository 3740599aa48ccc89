// Stand-in for SQL Server (part of stubs/SqlServer): runs the T-SQL that the library and
// sql/schema.sql send on SQLite. Statements carry no semicolons and each starts on a line of its
// own; `if <condition>` with `begin ... end else begin ... end` is carried out here, and `select top`,
// `OFFSET ... FETCH NEXT`, `truncate table` and `dbo.` are turned into SQLite's forms.
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    /// <summary>
    /// What one statement gave: a result set (names, declared types, rows) or a count of rows.
    /// </summary>
    public class StatementResult
    {
        public string[] Names;
        public string[] Types;
        public List<object[]> Rows;
        public int Count;
    }

    public class TSqlRunner
    {
        private const RegexOptions Options = RegexOptions.IgnoreCase | RegexOptions.Singleline;
        private static readonly Regex StatementStart = new Regex(@"^(select|insert|update|delete|truncate|create|drop|alter)\b", Options);
        private static readonly Regex BlockWord = new Regex(@"^(begin|end|else)\b\s*", Options);

        private class Token
        {
            public string Kind;
            public string Text;
        }

        private readonly SqliteConnection db;
        private readonly IDictionary<string, object> parameters;
        private readonly List<StatementResult> results;
        private List<Token> tokens;
        private int next;

        private TSqlRunner(SqliteConnection db, IDictionary<string, object> parameters, List<StatementResult> results)
        {
            this.db = db;
            this.parameters = parameters;
            this.results = results;
        }

        /// <summary>
        /// Runs a batch, adding each statement's result to results; a failing statement throws
        /// and ends the batch.
        /// </summary>
        public static void Run(SqliteConnection db, string batch, IDictionary<string, object> parameters, List<StatementResult> results)
        {
            TSqlRunner runner = new TSqlRunner(db, parameters, results);
            runner.tokens = Tokenize(batch);
            while (runner.next < runner.tokens.Count)
            {
                runner.RunOne(true);
            }
        }

        private static List<Token> Tokenize(string batch)
        {
            List<Token> tokens = new List<Token>();
            foreach (string raw in batch.Split('\n'))
            {
                string line = raw.Trim();
                if (line.StartsWith("--"))
                {
                    continue;
                }
                Match word;
                // Any line that starts with begin, end or else loses that word as a block marker,
                // so `begin tran` becomes a block followed by a `tran` statement, and a CASE's
                // `end` at the head of a line closes a block, where SQL Server reads both as part
                // of the statement.
                while ((word = BlockWord.Match(line)).Success)
                {
                    tokens.Add(new Token { Kind = word.Groups[1].Value.ToLowerInvariant() });
                    line = line.Substring(word.Length);
                }
                if (line.Length == 0)
                {
                    continue;
                }
                // The condition is the rest of this one line, so a condition spread over lines, or
                // a statement written after it on the same line, does not work as it does in SQL
                // Server.
                if (Regex.IsMatch(line, @"^if\b", Options))
                {
                    tokens.Add(new Token { Kind = "if", Text = line.Substring(2) });
                }
                else if (StatementStart.IsMatch(line) || tokens.Count == 0 || tokens[tokens.Count - 1].Kind != "statement")
                {
                    tokens.Add(new Token { Kind = "statement", Text = line });
                }
                else
                {
                    tokens[tokens.Count - 1].Text += "\n" + line;
                }
            }
            return tokens;
        }

        /// <summary>
        /// Runs (or, when execute is false, only steps over) one statement, block or if.
        /// </summary>
        private void RunOne(bool execute)
        {
            if (next >= tokens.Count)
            {
                throw new InvalidOperationException("Incorrect syntax near the end of the batch.");
            }
            Token token = tokens[next++];
            switch (token.Kind)
            {
                case "statement":
                    if (execute)
                    {
                        Execute(token.Text);
                    }
                    break;
                case "begin":
                    while (next < tokens.Count && tokens[next].Kind != "end")
                    {
                        RunOne(execute);
                    }
                    next++;
                    break;
                case "if":
                    bool condition = execute && Evaluate(token.Text);
                    RunOne(execute && condition);
                    if (next < tokens.Count && tokens[next].Kind == "else")
                    {
                        next++;
                        RunOne(execute && !condition);
                    }
                    break;
                default:
                    throw new InvalidOperationException($"Incorrect syntax near '{token.Kind}'.");
            }
        }

        private bool Evaluate(string condition)
        {
            using (SqliteCommand cmd = CreateCommand("SELECT CASE WHEN " + Translate(condition) + " THEN 1 ELSE 0 END"))
            {
                return Convert.ToInt64(cmd.ExecuteScalar()) == 1;
            }
        }

        private void Execute(string statement)
        {
            using (SqliteCommand cmd = CreateCommand(Translate(statement)))
            using (SqliteDataReader reader = cmd.ExecuteReader())
            {
                StatementResult result = new StatementResult();
                if (reader.FieldCount > 0)
                {
                    result.Names = new string[reader.FieldCount];
                    result.Types = new string[reader.FieldCount];
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        result.Names[i] = reader.GetName(i);
                        result.Types[i] = reader.GetDataTypeName(i).ToLowerInvariant();
                    }
                    result.Rows = new List<object[]>();
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        result.Rows.Add(row);
                    }
                    result.Count = result.Rows.Count;
                }
                else
                {
                    result.Count = reader.RecordsAffected;
                }
                results.Add(result);
            }
        }

        private SqliteCommand CreateCommand(string sql)
        {
            SqliteCommand cmd = db.CreateCommand();
            cmd.CommandText = sql;
            foreach (KeyValuePair<string, object> p in parameters)
            {
                cmd.Parameters.AddWithValue(p.Key, p.Value ?? DBNull.Value);
            }
            return cmd;
        }

        /// <summary>
        /// Turns one T-SQL statement into SQLite's.
        /// </summary>
        public static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bdbo\.", "", Options);
            // SQLite's DELETE keeps the counter of an AUTOINCREMENT column, unlike SQL Server's
            // TRUNCATE TABLE, which resets the identity seed.
            sql = Regex.Replace(sql, @"^truncate\s+table\b", "DELETE FROM", Options);
            sql = Regex.Replace(sql, @"\bOFFSET\s+(\S+)\s+ROWS?\s+FETCH\s+(?:NEXT|FIRST)\s+(\S+)\s+ROWS?\s+ONLY\b", "LIMIT $2 OFFSET $1", Options);
            // Only a literal number after TOP at the head of the statement is rewritten; `TOP
            // (@n)`, `TOP ... PERCENT` and TOP in a subquery, UPDATE or DELETE reach SQLite
            // unchanged, though SQL Server takes them.
            return Regex.Replace(sql, @"^select\s+top\s+(\d+)\s+(.*)$", "SELECT $2 LIMIT $1", Options);
        }
    }
}
