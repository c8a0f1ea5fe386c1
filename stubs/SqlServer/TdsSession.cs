// Stands in for SQL Server's TDS endpoint: prelogin (no encryption), login7, SQL batch, RPC (sp_executesql, procedures), transaction manager, attention.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServer
{
    public class TdsSession
    {
        const byte PreLogin = 0x12, Login7 = 0x10, SqlBatch = 0x01, Rpc = 0x03, TransMgr = 0x0E, Attention = 0x06, Reply = 0x04;
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 }; // SQL_Latin1_General_CP1_CI_AS

        readonly TcpClient m_Client;
        readonly NetworkStream m_Stream;
        readonly Database m_Database;
        SqliteConnection m_Conn;
        SqliteTransaction m_Tran;
        long m_TranId;
        int m_TranCount; // SQL Server's @@TRANCOUNT: a begin inside a transaction nests, its commit only counts down
        int m_PacketSize = 4096;
        string m_DbName = "master";
        readonly MemoryStream m_Out = new MemoryStream();

        static TdsSession() { Encoding.RegisterProvider(CodePagesEncodingProvider.Instance); }

        public TdsSession(TcpClient client, Database database)
        {
            m_Client = client;
            m_Stream = client.GetStream();
            m_Database = database;
        }

        public void Run()
        {
            try
            {
                byte type;
                byte[] msg;
                while ((msg = ReadMessage(out type)) != null)
                {
                    switch (type)
                    {
                        case PreLogin: OnPreLogin(); break;
                        case Login7: OnLogin(msg); break;
                        case SqlBatch: OnBatch(msg); break;
                        case Rpc: OnRpc(msg); break;
                        case TransMgr: OnTransaction(msg); break;
                        case Attention: Done(0xFD, 0x20, 0, 0); break;
                        default: Error(50000, "Unsupported TDS message type " + type); Done(0xFD, 0x02, 0, 0); break;
                    }
                    Flush();
                }
            }
            catch (IOException) { }
            catch (SocketException) { }
            finally
            {
                m_Tran?.Dispose();
                m_Conn?.Dispose();
                m_Client.Close();
            }
        }

        byte[] ReadMessage(out byte type)
        {
            type = 0;
            MemoryStream msg = new MemoryStream();
            byte[] header = new byte[8];
            while (true)
            {
                if (!ReadFully(header)) return null;
                type = header[0];
                if (msg.Length == 0 && (header[1] & 0x18) != 0) ResetConnection();
                byte[] body = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadFully(body)) return null;
                msg.Write(body, 0, body.Length);
                if ((header[1] & 0x01) != 0) return msg.ToArray();
            }
        }

        // a pooled connection handed out again: what the last user left open is rolled back, as SQL Server does
        void ResetConnection()
        {
            if (m_Tran != null) { m_Tran.Rollback(); m_Tran.Dispose(); m_Tran = null; }
            m_TranCount = 0;
            B(0xE3); U16(3); B(18); B(0); B(0);
        }

        bool ReadFully(byte[] buf)
        {
            for (int off = 0; off < buf.Length;)
            {
                int n = m_Stream.Read(buf, off, buf.Length - off);
                if (n <= 0) return false;
                off += n;
            }
            return true;
        }

        void Flush()
        {
            byte[] data = m_Out.ToArray();
            m_Out.SetLength(0);
            int max = m_PacketSize - 8, id = 1;
            for (int off = 0; off < data.Length || off == 0; off += max)
            {
                int len = Math.Min(max, data.Length - off);
                bool last = off + len >= data.Length;
                byte[] packet = new byte[len + 8];
                packet[0] = Reply; packet[1] = (byte)(last ? 1 : 0);
                packet[2] = (byte)((len + 8) >> 8); packet[3] = (byte)(len + 8);
                packet[6] = (byte)id++;
                Array.Copy(data, off, packet, 8, len);
                m_Stream.Write(packet, 0, packet.Length);
                if (last) break;
            }
        }

        // ---- output tokens ----
        void B(int v) => m_Out.WriteByte((byte)v);
        void U16(int v) { B(v); B(v >> 8); }
        void U32(long v) { U16((int)(v & 0xFFFF)); U16((int)(v >> 16)); }
        void U64(long v) { U32(v & 0xFFFFFFFF); U32(v >> 32); }
        void Bytes(byte[] b) => m_Out.Write(b, 0, b.Length);
        void BVarChar(string s) { B(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }
        void UsVarChar(string s) { U16(s.Length); Bytes(Encoding.Unicode.GetBytes(s)); }

        void Done(byte token, int status, int curCmd, long rows) { B(token); U16(status); U16(curCmd); U64(rows); }

        void Error(int number, string message)
        {
            MemoryStream save = SwapOut();
            U32(number); B(1); B(16); UsVarChar(message); BVarChar("SqlServerStandIn"); BVarChar(""); U32(1);
            byte[] body = RestoreOut(save);
            B(0xAA); U16(body.Length); Bytes(body);
        }

        void EnvChange(int type, byte[] newValue, byte[] oldValue)
        {
            B(0xE3); U16(3 + newValue.Length + oldValue.Length); B(type);
            B(newValue.Length); Bytes(newValue); B(oldValue.Length); Bytes(oldValue);
        }

        void EnvChange(int type, string newValue, string oldValue)
        {
            B(0xE3); U16(3 + 2 * (newValue.Length + oldValue.Length)); B(type); BVarChar(newValue); BVarChar(oldValue);
        }

        MemoryStream SwapOut() { MemoryStream copy = new MemoryStream(); m_Out.Position = 0; m_Out.CopyTo(copy); m_Out.SetLength(0); return copy; }
        byte[] RestoreOut(MemoryStream saved) { byte[] body = m_Out.ToArray(); m_Out.SetLength(0); saved.Position = 0; saved.CopyTo(m_Out); return body; }

        // ---- prelogin and login ----
        void OnPreLogin()
        {
            // VERSION, ENCRYPTION = NOT_SUP, INSTOPT, THREADID, MARS = off
            byte[][] values = { new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }, new byte[] { 2 }, new byte[] { 0 }, new byte[4], new byte[] { 0 } };
            int offset = values.Length * 5 + 1;
            for (int i = 0; i < values.Length; i++)
            {
                B(i); B(offset >> 8); B(offset); B(0); B(values[i].Length);
                offset += values[i].Length;
            }
            B(0xFF);
            foreach (byte[] v in values) Bytes(v);
        }

        void OnLogin(byte[] msg)
        {
            m_PacketSize = Math.Max(512, Math.Min(32767, BitConverter.ToInt32(msg, 8)));
            string db = LoginString(msg, 68);
            m_Conn = m_Database.Open();
            if (db.Length > 0) m_DbName = db;

            EnvChange(1, m_DbName, "master");
            EnvChange(7, Collation, new byte[0]);
            EnvChange(2, "us_english", "");
            EnvChange(4, m_PacketSize.ToString(), "4096");
            MemoryStream save = SwapOut();
            B(1); B(0x74); B(0); B(0); B(4); BVarChar("Microsoft SQL Server"); B(15); B(0); B(0x07); B(0xD0);
            byte[] ack = RestoreOut(save);
            B(0xAD); U16(ack.Length); Bytes(ack);
            Done(0xFD, 0, 0, 0);
        }

        static string LoginString(byte[] msg, int at)
        {
            int off = BitConverter.ToUInt16(msg, at), len = BitConverter.ToUInt16(msg, at + 2);
            return Encoding.Unicode.GetString(msg, off, len * 2);
        }

        // ---- requests ----
        static int SkipHeaders(byte[] msg) => BitConverter.ToInt32(msg, 0);

        void OnBatch(byte[] msg)
        {
            int start = SkipHeaders(msg);
            string sql = Encoding.Unicode.GetString(msg, start, msg.Length - start);
            Execute(sql, new List<SqliteParameter>(), 0xFD);
            Done(0xFD, 0, 0, 0);
        }

        void OnRpc(byte[] msg)
        {
            Reader r = new Reader(msg, SkipHeaders(msg));
            int nameLen = r.U16();
            string proc = nameLen == 0xFFFF ? (r.U16() == 10 ? "sp_executesql" : "?") : r.Unicode(nameLen);
            r.U16(); // option flags
            List<SqliteParameter> args = new List<SqliteParameter>();
            while (r.Pos < msg.Length && msg[r.Pos] != 0x80 && msg[r.Pos] != 0xFF)
            {
                string name = r.Unicode(r.Byte());
                r.Byte(); // status
                args.Add(new SqliteParameter(name.Length > 0 ? name : "@p" + args.Count, r.Value() ?? DBNull.Value));
            }

            bool ok;
            if (proc.Equals("sp_executesql", StringComparison.OrdinalIgnoreCase))
            {
                // @stmt, @params (the declarations), then the values
                string sql = args.Count > 0 ? args[0].Value as string : null;
                ok = Execute(sql ?? "", args.GetRange(Math.Min(args.Count, 2), Math.Max(0, args.Count - 2)), 0xFF);
            }
            else if (m_Database.Procedures.TryGetValue(proc.StartsWith("dbo.") ? proc.Substring(4) : proc, out string body))
                ok = Execute(body, args, 0xFF);
            else
            {
                Error(2812, "Could not find stored procedure '" + proc + "'.");
                ok = false;
            }
            B(0x79); U32(ok ? 0 : -6); // RETURNSTATUS
            Done(0xFE, ok ? 0 : 0x02, 0xE0, 0);
        }

        void OnTransaction(byte[] msg)
        {
            Reader r = new Reader(msg, SkipHeaders(msg));
            int request = r.U16();
            try
            {
                switch (request)
                {
                    case 5: // begin: SQLite's transaction waits for the first write (Execute), so one that only reads blocks no writer
                        m_TranCount++;
                        m_TranId++;
                        EnvChange(8, BitConverter.GetBytes(m_TranId), new byte[0]);
                        break;
                    case 7: // commit
                    case 8: // rollback
                        r.Unicode(r.Byte());
                        string savepoint = request == 8 ? r.LastName : "";
                        if (savepoint.Length > 0) { m_Tran.Rollback(savepoint); break; }
                        if (request == 7 && --m_TranCount > 0) break;
                        if (m_Tran != null) { if (request == 7) m_Tran.Commit(); else m_Tran.Rollback(); m_Tran.Dispose(); }
                        m_Tran = null;
                        m_TranCount = 0;
                        EnvChange(request == 7 ? 9 : 10, new byte[0], BitConverter.GetBytes(m_TranId));
                        break;
                    case 9: // save
                        m_Tran.Save(r.Unicode(r.Byte()));
                        break;
                    default:
                        Error(50000, "Unsupported transaction manager request " + request);
                        Done(0xFD, 0x02, 0, 0);
                        return;
                }
                Done(0xFD, 0, 0, 0);
            }
            catch (Exception ex)
            {
                Error(3902, ex.Message);
                Done(0xFD, 0x02, 0, 0);
            }
        }

        // runs the statements of a batch; each result set as COLMETADATA/ROW/DONE, row counts as DONE; stops at the first error
        bool Execute(string batch, List<SqliteParameter> args, byte doneToken)
        {
            foreach (string stmt in TSql.Split(batch))
            {
                string sql = TSql.Rewrite(stmt, m_DbName);
                if (sql == null) continue;
                long mark = m_Out.Length;
                try
                {
                    if (m_TranCount > 0 && m_Tran == null && !sql.TrimStart().StartsWith("SELECT", StringComparison.OrdinalIgnoreCase)) m_Tran = m_Conn.BeginTransaction();
                    using (SqliteCommand cmd = new SqliteCommand(sql, m_Conn, m_Tran))
                    {
                        // T-SQL names are case-insensitive: bind under the spelling the statement uses
                        foreach (SqliteParameter p in args)
                        {
                            System.Text.RegularExpressions.Match used = System.Text.RegularExpressions.Regex.Match(sql,
                                System.Text.RegularExpressions.Regex.Escape(p.ParameterName) + @"(?![\w@#$])", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                            if (used.Success && !cmd.Parameters.Contains(used.Value)) cmd.Parameters.Add(new SqliteParameter(used.Value, p.Value));
                        }
                        using (SqliteDataReader reader = cmd.ExecuteReader())
                        {
                            if (reader.FieldCount > 0) SendResult(reader, doneToken);
                            else Done(doneToken, 0x11, Verb(sql), reader.RecordsAffected);
                        }
                    }
                }
                catch (Exception ex)
                {
                    m_Out.SetLength(mark);
                    Error(Number(ex), ex.Message + " [" + sql + "]");
                    Done(doneToken, 0x03, 0, 0);
                    return false;
                }
            }
            return true;
        }

        static int Verb(string sql)
        {
            string w = sql.TrimStart().Split(' ', '\t', '\r', '\n')[0].ToUpperInvariant();
            return w == "INSERT" ? 0xC3 : w == "DELETE" ? 0xC4 : w == "UPDATE" ? 0xC5 : 0xC1;
        }

        static int Number(Exception ex)
        {
            string m = ex.Message;
            if (m.Contains("UNIQUE constraint")) return 2627;
            if (m.Contains("FOREIGN KEY constraint")) return 547;
            if (m.Contains("NOT NULL constraint")) return 515;
            if (m.Contains("no such table")) return 208;
            if (m.Contains("no such column")) return 207;
            if (m.Contains("syntax error")) return 102;
            return 50000;
        }

        // ---- result sets ----
        enum Col { Int, BigInt, SmallInt, TinyInt, Bit, Float, Real, Decimal, DateTime, Guid, NVarChar, VarBinary }

        void SendResult(SqliteDataReader reader, byte doneToken)
        {
            int n = reader.FieldCount;
            string[] decl = new string[n];
            for (int i = 0; i < n; i++)
                try { decl[i] = reader.GetDataTypeName(i); } catch (Exception) { decl[i] = ""; }
            List<object[]> rows = new List<object[]>();
            while (reader.Read())
            {
                object[] row = new object[n];
                reader.GetValues(row);
                rows.Add(row);
            }

            Col[] types = new Col[n];
            int[] scales = new int[n];
            bool[] max = new bool[n];
            for (int i = 0; i < n; i++)
            {
                types[i] = ColumnType(decl[i], rows, i, out scales[i]);
                foreach (object[] row in rows)
                    if ((row[i] is string s && s.Length > 4000) || (row[i] is byte[] b && b.Length > 8000)) max[i] = true;
                if (decl[i].Contains("(2147483647)")) max[i] = true;
            }

            B(0x81); U16(n);
            for (int i = 0; i < n; i++)
            {
                U32(0); U16(0x0001 | 0x0008);
                switch (types[i])
                {
                    case Col.Int: B(0x26); B(4); break;
                    case Col.BigInt: B(0x26); B(8); break;
                    case Col.SmallInt: B(0x26); B(2); break;
                    case Col.TinyInt: B(0x26); B(1); break;
                    case Col.Bit: B(0x68); B(1); break;
                    case Col.Float: B(0x6D); B(8); break;
                    case Col.Real: B(0x6D); B(4); break;
                    case Col.Decimal: B(0x6A); B(17); B(38); B(scales[i]); break;
                    case Col.DateTime: B(0x6F); B(8); break;
                    case Col.Guid: B(0x24); B(16); break;
                    case Col.NVarChar: B(0xE7); U16(max[i] ? 0xFFFF : 8000); Bytes(Collation); break;
                    case Col.VarBinary: B(0xA5); U16(max[i] ? 0xFFFF : 8000); break;
                }
                string name = reader.GetName(i);
                BVarChar(System.Text.RegularExpressions.Regex.IsMatch(name, @"^[\w@#$ ]+$") ? name : ""); // an expression has no column name
            }
            foreach (object[] row in rows)
            {
                B(0xD1);
                for (int i = 0; i < n; i++) WriteValue(types[i], scales[i], max[i], row[i] is DBNull ? null : row[i]);
            }
            Done(doneToken, 0x11, 0xC1, rows.Count);
        }

        static Col ColumnType(string decl, List<object[]> rows, int i, out int scale)
        {
            scale = 0;
            string d = decl.ToLowerInvariant();
            System.Text.RegularExpressions.Match m = System.Text.RegularExpressions.Regex.Match(d, @"^(decimal|numeric)\s*\(\s*\d+\s*,\s*(\d+)\s*\)");
            if (m.Success) { scale = int.Parse(m.Groups[2].Value); return Col.Decimal; }
            if (d.StartsWith("decimal") || d.StartsWith("numeric") || d.Contains("money")) return Col.Decimal;
            if (d == "bigint") return Col.BigInt;
            if (d == "smallint") return Col.SmallInt;
            if (d == "tinyint") return Col.TinyInt;
            if (d == "bit") return Col.Bit;
            if (d == "float" || d == "double") return Col.Float;
            if (d == "real") return Col.Real;
            if (d.StartsWith("datetime") || d == "date" || d == "smalldatetime") return Col.DateTime;
            if (d == "uniqueidentifier") return Col.Guid;
            if (d.Contains("char") || d.Contains("text") || d == "xml") return Col.NVarChar;
            if (d.Contains("binary") || d == "image" || d == "blob") return Col.VarBinary;
            object first = null;
            bool big = false;
            foreach (object[] row in rows)
            {
                if (row[i] is DBNull) continue;
                first = first ?? row[i];
                if (row[i] is long l && (l > int.MaxValue || l < int.MinValue)) big = true;
            }
            if (first is long || d == "int" || d == "integer") return big ? Col.BigInt : Col.Int;
            if (first is double) return Col.Float;
            if (first is byte[]) return Col.VarBinary;
            return Col.NVarChar;
        }

        void WriteValue(Col type, int scale, bool max, object v)
        {
            switch (type)
            {
                case Col.Int: if (v == null) B(0); else { B(4); U32(Convert.ToInt32(v)); } break;
                case Col.BigInt: if (v == null) B(0); else { B(8); U64(Convert.ToInt64(v)); } break;
                case Col.SmallInt: if (v == null) B(0); else { B(2); U16(Convert.ToInt16(v)); } break;
                case Col.TinyInt: if (v == null) B(0); else { B(1); B(Convert.ToByte(v)); } break;
                case Col.Bit: if (v == null) B(0); else { B(1); B(Convert.ToInt64(v) != 0 ? 1 : 0); } break;
                case Col.Float: if (v == null) B(0); else { B(8); U64(BitConverter.DoubleToInt64Bits(Convert.ToDouble(v, CultureInfo.InvariantCulture))); } break;
                case Col.Real: if (v == null) B(0); else { B(4); U32(BitConverter.SingleToInt32Bits(Convert.ToSingle(v, CultureInfo.InvariantCulture))); } break;
                case Col.Decimal:
                    if (v == null) { B(0); break; }
                    decimal dec = Math.Round(Convert.ToDecimal(v, CultureInfo.InvariantCulture), scale);
                    BigInteger units = new BigInteger(Math.Abs(dec) * (decimal)Math.Pow(10, scale));
                    byte[] mag = new byte[16];
                    units.ToByteArray().AsSpan(0, Math.Min(16, units.GetByteCount())).CopyTo(mag);
                    B(17); B(dec < 0 ? 0 : 1); Bytes(mag);
                    break;
                case Col.DateTime:
                    if (v == null) { B(0); break; }
                    DateTime t = v is string s ? DateTime.Parse(s, CultureInfo.InvariantCulture) : Convert.ToDateTime(v, CultureInfo.InvariantCulture);
                    B(8); U32((t.Date - new DateTime(1900, 1, 1)).Days); U32((long)Math.Round(t.TimeOfDay.TotalMilliseconds * 0.3));
                    break;
                case Col.Guid:
                    if (v == null) { B(0); break; }
                    B(16); Bytes(v is byte[] g ? g : Guid.Parse(v.ToString()).ToByteArray());
                    break;
                case Col.NVarChar:
                case Col.VarBinary:
                    byte[] data = v == null ? null : type == Col.VarBinary ? (v as byte[] ?? Encoding.UTF8.GetBytes(v.ToString()))
                        : Encoding.Unicode.GetBytes(v is byte[] raw ? Encoding.UTF8.GetString(raw) : Convert.ToString(v, CultureInfo.InvariantCulture));
                    if (!max) { if (data == null) U16(0xFFFF); else { U16(data.Length); Bytes(data); } break; }
                    if (data == null) { U64(-1); break; }
                    U64(data.Length);
                    if (data.Length > 0) { U32(data.Length); Bytes(data); }
                    U32(0);
                    break;
            }
        }

        // ---- parameter values of RPC calls ----
        class Reader
        {
            readonly byte[] m_Buf;
            public int Pos;
            public string LastName = "";
            public Reader(byte[] buf, int pos) { m_Buf = buf; Pos = pos; }
            public int Byte() => m_Buf[Pos++];
            public int U16() { int v = BitConverter.ToUInt16(m_Buf, Pos); Pos += 2; return v; }
            public int I32() { int v = BitConverter.ToInt32(m_Buf, Pos); Pos += 4; return v; }
            public long I64() { long v = BitConverter.ToInt64(m_Buf, Pos); Pos += 8; return v; }
            public byte[] Take(int n) { byte[] b = new byte[n]; Array.Copy(m_Buf, Pos, b, 0, n); Pos += n; return b; }
            public string Unicode(int chars) { LastName = Encoding.Unicode.GetString(m_Buf, Pos, chars * 2); Pos += chars * 2; return LastName; }

            byte[] Plp()
            {
                long total = I64();
                if (total == -1) return null;
                MemoryStream ms = new MemoryStream();
                for (int len; (len = I32()) != 0;) ms.Write(Take(len), 0, len);
                return ms.ToArray();
            }

            static object Fixed(int type, byte[] b)
            {
                switch (type)
                {
                    case 0x30: return (long)b[0];
                    case 0x32: return (long)b[0];
                    case 0x34: return (long)BitConverter.ToInt16(b, 0);
                    case 0x38: return (long)BitConverter.ToInt32(b, 0);
                    case 0x7F: return BitConverter.ToInt64(b, 0);
                    case 0x3B: return (double)BitConverter.ToSingle(b, 0);
                    case 0x3E: return BitConverter.ToDouble(b, 0);
                    case 0x3D: return TSql.FormatDate(new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(b, 0)).AddMilliseconds(BitConverter.ToUInt32(b, 4) / 0.3));
                    case 0x3A: return TSql.FormatDate(new DateTime(1900, 1, 1).AddDays(BitConverter.ToUInt16(b, 0)).AddMinutes(BitConverter.ToUInt16(b, 2)));
                    case 0x3C: return (double)(((long)BitConverter.ToInt32(b, 0) << 32 | BitConverter.ToUInt32(b, 4)) / 10000m);
                    case 0x7A: return BitConverter.ToInt32(b, 0) / 10000.0;
                }
                throw new NotSupportedException("type " + type);
            }

            static int FixedLen(int type) => type switch { 0x1F => 0, 0x30 => 1, 0x32 => 1, 0x34 => 2, 0x38 => 4, 0x7F => 8, 0x3B => 4, 0x3E => 8, 0x3D => 8, 0x3A => 4, 0x3C => 8, 0x7A => 4, _ => -1 };

            public object Value()
            {
                int type = Byte();
                int fl = FixedLen(type);
                if (fl == 0) return null;
                if (fl > 0) return Fixed(type, Take(fl));
                switch (type)
                {
                    case 0x26: case 0x68: case 0x6D: case 0x6E: case 0x6F:
                    {
                        int max = Byte(), len = Byte();
                        if (len == 0) return null;
                        byte[] b = Take(len);
                        if (type == 0x26 || type == 0x68) return Fixed(len == 1 ? 0x30 : len == 2 ? 0x34 : len == 4 ? 0x38 : 0x7F, b);
                        if (type == 0x6D) return Fixed(len == 4 ? 0x3B : 0x3E, b);
                        if (type == 0x6E) return Fixed(len == 4 ? 0x7A : 0x3C, b);
                        return Fixed(len == 4 ? 0x3A : 0x3D, b);
                    }
                    case 0x24:
                    {
                        Byte(); int len = Byte();
                        return len == 0 ? null : new Guid(Take(16)).ToString().ToUpperInvariant();
                    }
                    case 0x6A: case 0x6C: case 0x37: case 0x3F:
                    {
                        Byte(); Byte(); int scale = Byte(); int len = Byte();
                        if (len == 0) return null;
                        int sign = Byte();
                        byte[] mag = Take(len - 1);
                        decimal d = (decimal)new BigInteger(mag, true) / (decimal)Math.Pow(10, scale);
                        return (double)(sign == 0 ? -d : d);
                    }
                    case 0x28:
                    {
                        int len = Byte();
                        return len == 0 ? null : TSql.FormatDate(new DateTime(1, 1, 1).AddDays(Take(3).ToInt24()));
                    }
                    case 0x29: case 0x2A: case 0x2B:
                    {
                        int scale = Byte(), len = Byte();
                        if (len == 0) return null;
                        int timeLen = scale <= 2 ? 3 : scale <= 4 ? 4 : 5;
                        byte[] tb = Take(timeLen);
                        long units = 0;
                        for (int k = timeLen - 1; k >= 0; k--) units = units * 256 + tb[k];
                        TimeSpan time = TimeSpan.FromTicks(units * (long)Math.Pow(10, 7 - scale));
                        if (type == 0x29) return time.ToString();
                        DateTime dt = new DateTime(1, 1, 1).AddDays(Take(3).ToInt24()).Add(time);
                        if (type == 0x2B) Take(2);
                        return TSql.FormatDate(dt);
                    }
                    case 0xA7: case 0xAF: case 0xE7: case 0xEF: case 0xA5: case 0xAD:
                    {
                        int max = U16();
                        Encoding enc = Encoding.Unicode;
                        if (type != 0xA5 && type != 0xAD) { byte[] coll = Take(5); if (type == 0xA7 || type == 0xAF) enc = CodePage(coll); }
                        byte[] data;
                        if (max == 0xFFFF) data = Plp();
                        else { int len = U16(); data = len == 0xFFFF ? null : Take(len); }
                        if (data == null) return null;
                        return type == 0xA5 || type == 0xAD ? data : (object)enc.GetString(data);
                    }
                    case 0x23: case 0x63: case 0x22:
                    {
                        I32();
                        Encoding enc = Encoding.Unicode;
                        if (type != 0x22) { byte[] coll = Take(5); if (type == 0x23) enc = CodePage(coll); }
                        int len = I32();
                        if (len == -1) return null;
                        byte[] data = Take(len);
                        return type == 0x22 ? data : (object)enc.GetString(data);
                    }
                    case 0xF1:
                    {
                        if (Byte() != 0) throw new NotSupportedException("xml schema collection");
                        byte[] data = Plp();
                        return data == null ? null : Encoding.Unicode.GetString(data);
                    }
                }
                throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2"));
            }

            static Encoding CodePage(byte[] collation)
            {
                int lcid = collation[0] | (collation[1] << 8) | ((collation[2] & 0x0F) << 16);
                try { return collation[4] != 0 ? Encoding.GetEncoding(1252) : Encoding.GetEncoding(new CultureInfo(lcid).TextInfo.ANSICodePage); }
                catch (Exception) { return Encoding.GetEncoding(1252); }
            }
        }
    }

    static class ByteExtensions
    {
        public static int ToInt24(this byte[] b) => b[0] | (b[1] << 8) | (b[2] << 16);
    }
}
