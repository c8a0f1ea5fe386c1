// Stands in for Microsoft SQL Server's storage: a fresh SQLite database loaded from the schema file, with the T-SQL functions the project's SQL calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class Database
    {
        readonly string m_ConnectionString;
        readonly string m_FileStreamDir;
        public readonly Dictionary<string, string> Procedures = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

        public Database(string file, string schemaFile)
        {
            foreach (string f in new[] { file, file + "-wal", file + "-shm" })
                if (File.Exists(f)) File.Delete(f);
            m_FileStreamDir = file + ".filestream";
            if (Directory.Exists(m_FileStreamDir)) Directory.Delete(m_FileStreamDir, true);
            m_ConnectionString = new SqliteConnectionStringBuilder { DataSource = file, DefaultTimeout = 30, ForeignKeys = true }.ToString();

            using (SqliteConnection conn = Open())
            {
                new SqliteCommand("PRAGMA journal_mode=WAL", conn).ExecuteNonQuery();
                if (schemaFile == null) return;
                foreach (string batch in Regex.Split(File.ReadAllText(schemaFile), @"^\s*GO\s*$", RegexOptions.Multiline | RegexOptions.IgnoreCase))
                {
                    Match proc = Regex.Match(batch, @"CREATE\s+PROC(?:EDURE)?\s+(?:dbo\.)?(\w+)(.*?)\bAS\s+BEGIN\b(.*)\bEND\s*;?\s*$", RegexOptions.Singleline | RegexOptions.IgnoreCase);
                    if (proc.Success) { Procedures[proc.Groups[1].Value] = proc.Groups[3].Value; continue; }
                    foreach (string stmt in TSql.Split(batch))
                        if (TSql.RewriteSchema(stmt) is string sql) new SqliteCommand(sql, conn).ExecuteNonQuery();
                }
            }
        }

        public SqliteConnection Open()
        {
            SqliteConnection conn = new SqliteConnection(m_ConnectionString);
            conn.Open();
            conn.CreateFunction("getdate", () => TSql.FormatDate(DateTime.Now), false);
            conn.CreateFunction("getutcdate", () => TSql.FormatDate(DateTime.UtcNow), false);
            conn.CreateFunction("sysdatetime", () => TSql.FormatDate(DateTime.Now), false);
            conn.CreateFunction("newid", () => Guid.NewGuid().ToString().ToUpperInvariant(), false);
            conn.CreateFunction("len", (string s) => s == null ? (long?)null : s.TrimEnd(' ').Length);
            conn.CreateFunction("charindex", (string find, string s) => s == null || find == null ? 0L : s.IndexOf(find, StringComparison.OrdinalIgnoreCase) + 1L);
            conn.CreateFunction("format", (object v, string fmt) => v == null ? null : Convert.ToDecimal(v).ToString(fmt));
            conn.CreateFunction("like", (string pattern, string s) => Like(pattern, s, null));
            conn.CreateFunction("like", (string pattern, string s, string esc) => Like(pattern, s, esc));
            // FILESTREAM: the column's data is a file under <db>.filestream/<column>/<row>; the path is handed out, no transaction context is kept
            conn.CreateFunction("filestream_path", (string column, long row) => FileStreamPath(column, row));
            conn.CreateFunction("get_filestream_transaction_context", () => new byte[16], false);
            conn.CreateFunction("encryptbypassphrase", (string pass, object text) => Crypt(pass, text, true), false);
            conn.CreateFunction("decryptbypassphrase", (string pass, object data) => Crypt(pass, data, false));
            return conn;
        }

        string FileStreamPath(string column, long row)
        {
            string dir = Path.Combine(m_FileStreamDir, column);
            Directory.CreateDirectory(dir);
            return Path.Combine(dir, row.ToString());
        }

        // T-SQL LIKE: % _ [set] [^set], case-insensitive as the default collation
        static bool? Like(string pattern, string s, string esc)
        {
            if (pattern == null || s == null) return null;
            StringBuilder re = new StringBuilder("^");
            for (int i = 0; i < pattern.Length; i++)
            {
                char c = pattern[i];
                if (esc != null && esc.Length == 1 && c == esc[0] && i + 1 < pattern.Length) re.Append(Regex.Escape(pattern[++i].ToString()));
                else if (c == '%') re.Append(".*");
                else if (c == '_') re.Append('.');
                else if (c == '[' && pattern.IndexOf(']', i + 1) > i + 1)
                {
                    int end = pattern.IndexOf(']', i + 1);
                    string set = pattern.Substring(i + 1, end - i - 1);
                    re.Append('[').Append(set.StartsWith("^") ? "^" + set.Substring(1).Replace("\\", "\\\\") : set.Replace("\\", "\\\\")).Append(']');
                    i = end;
                }
                else re.Append(Regex.Escape(c.ToString()));
            }
            return Regex.IsMatch(s, re.Append('$').ToString(), RegexOptions.IgnoreCase | RegexOptions.Singleline);
        }

        // ENCRYPTBYPASSPHRASE / DECRYPTBYPASSPHRASE: AES with a key from the passphrase, random IV ahead of the data
        static byte[] Crypt(string pass, object value, bool encrypt)
        {
            if (pass == null || value == null) return null;
            using (Aes aes = Aes.Create())
            {
                aes.Key = SHA256.HashData(Encoding.UTF8.GetBytes(pass));
                if (encrypt)
                {
                    byte[] plain = value as byte[] ?? Encoding.UTF8.GetBytes(value.ToString());
                    byte[] cipher = aes.EncryptCbc(plain, aes.IV);
                    byte[] result = new byte[16 + cipher.Length];
                    aes.IV.CopyTo(result, 0);
                    cipher.CopyTo(result, 16);
                    return result;
                }
                byte[] data = value as byte[];
                if (data == null || data.Length < 32) return null;
                try { return aes.DecryptCbc(data.AsSpan(16), data.AsSpan(0, 16)); }
                catch (CryptographicException) { return null; }
            }
        }
    }
}
