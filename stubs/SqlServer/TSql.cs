// Stands in for SQL Server's T-SQL dialect: splits batches and rewrites the T-SQL the project sends into SQLite's dialect.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace SqlServer
{
    public static class TSql
    {
        public static string FormatDate(DateTime d) => d.ToString("yyyy-MM-dd HH:mm:ss.fff", CultureInfo.InvariantCulture);

        static readonly Regex TokenRe = new Regex(
            @"\G(?:(?<ws>\s+)|(?<cm>--[^\n]*|/\*.*?\*/)|(?<str>N?'(?:[^']|'')*')|(?<br>\[[^\]]*\])|(?<dq>""[^""]*"")" +
            @"|(?<hex>0x[0-9A-Fa-f]*)|(?<num>\d+(?:\.\d+)?(?:[eE][-+]?\d+)?)|(?<id>[@#]{0,2}[A-Za-z_][A-Za-z0-9_@#$]*)|(?<p>.))",
            RegexOptions.Singleline);

        static readonly Regex DateLiteral = new Regex(@"^'\d{1,4}[-/.]\d{1,2}[-/.]\d{1,4}(?:[ T]\d{1,2}:\d{2}(?::\d{2}(?:\.\d+)?)?\s*(?:[AaPp][Mm])?)?'$");

        class Tok
        {
            public string Kind, Text;
            public Tok(string k, string t) { Kind = k; Text = t; }
            public bool Is(string word) => Kind == "id" && string.Equals(Text, word, StringComparison.OrdinalIgnoreCase);
            public bool Names(string name) => (Kind == "id" || Kind == "br") && string.Equals(Text.Trim('"'), name, StringComparison.OrdinalIgnoreCase);
            public override string ToString() => Text;
        }

        static List<Tok> Tokens(string sql)
        {
            List<Tok> toks = new List<Tok>();
            foreach (Match m in TokenRe.Matches(sql))
                foreach (string k in new[] { "ws", "cm", "str", "br", "dq", "hex", "num", "id", "p" })
                    if (m.Groups[k].Success) { toks.Add(new Tok(k, m.Value)); break; }
            return toks;
        }

        // statements of a batch, split at ';' outside literals and brackets
        public static List<string> Split(string batch)
        {
            List<string> stmts = new List<string>();
            StringBuilder cur = new StringBuilder();
            foreach (Tok t in Tokens(batch))
            {
                if (t.Kind == "p" && t.Text == ";") { Add(stmts, cur); continue; }
                cur.Append(t.Text);
            }
            Add(stmts, cur);
            return stmts;
        }

        static void Add(List<string> stmts, StringBuilder cur)
        {
            if (Tokens(cur.ToString()).Any(x => x.Kind != "ws" && x.Kind != "cm")) stmts.Add(cur.ToString());
            cur.Clear();
        }

        // the schema file's T-SQL column forms in SQLite's words
        public static string RewriteSchema(string stmt)
        {
            string s = Rewrite(stmt, null);
            if (s == null) return null;
            s = Regex.Replace(s, @"\bint\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+(?:NOT\s+NULL\s+)?PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\(\s*max\s*\)", "(2147483647)", RegexOptions.IgnoreCase);
            // the default collation is case-insensitive
            s = Regex.Replace(s, @"\b(n?varchar|n?char|n?text)\b(\s*\(\s*\d+\s*\))?", "$0 COLLATE NOCASE", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\b(?:FILESTREAM|ROWGUIDCOL|CLUSTERED|NONCLUSTERED)\b", "", RegexOptions.IgnoreCase);
            s = Regex.Replace(s, @"\bDEFAULT\s+(\w+\s*\(\s*\))", "DEFAULT ($1)", RegexOptions.IgnoreCase);
            return s;
        }

        // one statement of the project's T-SQL in SQLite's dialect; null when SQLite has nothing to do (SET options)
        public static string Rewrite(string stmt, string database)
        {
            List<Tok> t = Tokens(stmt);
            List<Tok> words = t.Where(x => x.Kind != "ws" && x.Kind != "cm").ToList();
            if (words.Count > 0 && (words[0].Is("SET") || words[0].Is("USE"))) return null;
            if (words.Count > 0 && (words[0].Is("BEGIN") || words[0].Is("COMMIT") || words[0].Is("ROLLBACK")) && words.Count <= 3)
                return words[0].Text;

            for (int i = 0; i < t.Count; i++)
            {
                Tok x = t[i];
                if (x.Kind == "str" && x.Text.StartsWith("N")) x.Text = x.Text.Substring(1);
                // a date literal (us_english, mdy) in the stored form yyyy-MM-dd HH:mm:ss.fff, as SQL Server converts it for a datetime column
                if (x.Kind == "str" && DateLiteral.IsMatch(x.Text) && DateTime.TryParse(x.Text.Trim('\''), CultureInfo.GetCultureInfo("en-US"), DateTimeStyles.None, out DateTime date))
                    x.Text = "'" + FormatDate(date) + "'";
                else if (x.Kind == "br") x.Text = "\"" + x.Text.Substring(1, x.Text.Length - 2) + "\"";
                else if (x.Kind == "hex") x.Text = "X'" + x.Text.Substring(2) + "'";
                else if (x.Is("ISNULL")) x.Text = "ifnull";
                else if (x.Is("SUBSTRING")) x.Text = "substr";
                else if (x.Is("SCOPE_IDENTITY") || x.Is("@@IDENTITY")) x.Text = "last_insert_rowid";
                else if (x.Is("NOLOCK") && Prev(t, i, 1).Text == "(" && Prev(t, i, 2).Is("WITH")) { Prev(t, i, 2).Text = ""; Prev(t, i, 1).Text = ""; x.Text = ""; Next(t, i, 1).Text = ""; }
            }

            // @@IDENTITY has no parentheses
            for (int i = 0; i < t.Count; i++)
                if (t[i].Text == "last_insert_rowid" && Next(t, i, 1).Text != "(") t[i].Text = "last_insert_rowid()";

            // dbo.X -> X, master.dbo.sysdatabases -> the one database this server holds
            for (int i = 0; i < t.Count; i++)
            {
                if (t[i].Names("master") && Next(t, i, 1).Text == "." && Next(t, i, 2).Names("dbo") && Next(t, i, 3).Text == "." && Next(t, i, 4).Names("sysdatabases"))
                {
                    Tok[] rest = { Next(t, i, 1), Next(t, i, 2), Next(t, i, 3), Next(t, i, 4) };
                    foreach (Tok r in rest) r.Text = "";
                    t[i].Text = "(SELECT '" + (database ?? "").Replace("'", "''") + "' AS name) sysdatabases";
                }
                else if (t[i].Names("dbo") && Next(t, i, 1).Text == ".") { t[i].Text = ""; Next(t, i, 1).Text = ""; }
            }

            // col.PathName() -> filestream_path('col', alias.rowid)
            for (int i = 0; i < t.Count; i++)
            {
                if (!t[i].Is("PathName") || Prev(t, i, 1).Text != "." || Next(t, i, 1).Text != "(") continue;
                Tok col = Prev(t, i, 2);
                string alias = Prev(t, i, 3).Text == "." && !Prev(t, i, 4).Is("INSERTED") ? Prev(t, i, 4).Text + "." : "";
                if (Prev(t, i, 3).Text == ".") { Prev(t, i, 4).Text = ""; Prev(t, i, 3).Text = ""; }
                t[i].Text = "filestream_path('" + col.Text.Trim('"') + "', " + alias + "rowid";
                col.Text = ""; Prev(t, i, 1).Text = ""; Next(t, i, 1).Text = "";
            }

            // string concatenation with + next to a string literal or FORMAT()
            for (int i = 0; i < t.Count; i++)
                if (t[i].Text == "+" && (Prev(t, i, 1).Kind == "str" || Next(t, i, 1).Kind == "str" || Next(t, i, 1).Is("FORMAT"))) t[i].Text = "||";

            List<Tok> w = t.Where(x => x.Kind != "ws" && x.Kind != "cm" && x.Text != "").ToList();

            // OUTPUT INSERTED.a, ... -> RETURNING a, ... at the end
            int o = w.FindIndex(x => x.Is("OUTPUT"));
            if (o >= 0)
            {
                int end = w.FindIndex(o, x => x.Is("VALUES") || x.Is("SELECT") || x.Is("WHERE") || x.Is("FROM") || x.Is("DEFAULT"));
                if (end < 0) end = w.Count;
                List<Tok> ret = w.GetRange(o + 1, end - o - 1);
                for (int k = 0; k + 1 < ret.Count; k++)
                    if ((ret[k].Is("INSERTED") || ret[k].Is("DELETED")) && ret[k + 1].Text == ".") { ret[k].Text = ""; ret[k + 1].Text = ""; }
                w.RemoveRange(o, end - o);
                w.Add(new Tok("id", "RETURNING"));
                w.AddRange(ret);
            }

            // OFFSET n ROWS FETCH NEXT m ROWS ONLY -> LIMIT m OFFSET n
            int off = w.FindIndex(x => x.Is("OFFSET"));
            if (off >= 0 && off + 7 < w.Count && w[off + 3].Is("FETCH") && w[off + 7].Is("ONLY"))
            {
                string skip = w[off + 1].Text, take = w[off + 5].Text;
                w.RemoveRange(off, 8);
                w.Insert(off, new Tok("id", "LIMIT " + take + " OFFSET " + skip));
            }

            // TOP n / TOP (n) -> LIMIT n at the end of its SELECT
            for (int i = 0; i < w.Count; i++)
            {
                if (!w[i].Is("TOP")) continue;
                int n = 1;
                string count = w[i + 1].Text;
                if (count == "(") { count = w[i + 2].Text; n = 3; }
                w.RemoveRange(i, n + 1);
                int depth = 0, j = i;
                for (; j < w.Count; j++)
                {
                    if (w[j].Text == "(") depth++;
                    else if (w[j].Text == ")" && --depth < 0) break;
                }
                w.Insert(j, new Tok("id", "LIMIT " + count));
            }

            StringBuilder sb = new StringBuilder();
            foreach (Tok x in w)
            {
                if (sb.Length > 0 && NeedsSpace(sb[sb.Length - 1], x.Text)) sb.Append(' ');
                sb.Append(x.Text);
            }
            return sb.ToString();
        }

        static bool NeedsSpace(char last, string next) => next.Length > 0 && !(last == '.' || next == "." || next == "," || next == ")" || last == '(' || (next == "(" && char.IsLetterOrDigit(last)));

        static Tok Prev(List<Tok> t, int i, int n)
        {
            for (int j = i - 1; j >= 0; j--)
                if (t[j].Kind != "ws" && t[j].Kind != "cm" && t[j].Text != "" && --n == 0) return t[j];
            return new Tok("none", "");
        }

        static Tok Next(List<Tok> t, int i, int n)
        {
            for (int j = i + 1; j < t.Count; j++)
                if (t[j].Kind != "ws" && t[j].Kind != "cm" && t[j].Text != "" && --n == 0) return t[j];
            return new Tok("none", "");
        }
    }
}
