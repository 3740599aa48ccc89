// Stand-in for SQL Server: listens on 127.0.0.1 at a given port, speaks enough of TDS 7.4 for
// System.Data.SqlClient (pre-login without encryption, login, SQL batches, sp_executesql calls,
// local transactions) and runs what it receives on SQLite, in a file or in memory, through
// TSqlRunner. One connection runs at a time; one in a transaction keeps its turn until it ends.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Numerics;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public sealed class TdsServer : IDisposable
    {
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        private static readonly DateTime BaseDate = new DateTime(1900, 1, 1);
        private const int PacketSize = 4096;

        private readonly TcpListener listener;
        private readonly SqliteConnection db;
        private readonly SemaphoreSlim turn = new SemaphoreSlim(1, 1);

        public int Port { get; }

        /// <summary>
        /// Starts listening at port (0 takes a free one) on the SQLite database at path, or in
        /// memory when path is ":memory:".
        /// </summary>
        public TdsServer(int port, string path = ":memory:")
        {
            db = new SqliteConnection("Data Source=" + path);
            db.Open();
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            _ = AcceptAsync();
        }

        public string ConnectionString => $"Server=127.0.0.1,{Port};User Id=sa;Password=x";

        /// <summary>
        /// Runs a T-SQL script (sql/schema.sql, say); a failing statement throws.
        /// </summary>
        public void RunScript(string script)
        {
            turn.Wait();
            try
            {
                TSqlRunner.Run(db, script, new Dictionary<string, object>(), new List<StatementResult>());
            }
            finally
            {
                turn.Release();
            }
        }

        public void Dispose()
        {
            listener.Stop();
            db.Dispose();
        }

        private async Task AcceptAsync()
        {
            while (true)
            {
                TcpClient client;
                try
                {
                    client = await listener.AcceptTcpClientAsync();
                }
                catch (Exception)
                {
                    return;
                }
                _ = Task.Run(() => ServeAsync(client));
            }
        }

        private async Task ServeAsync(TcpClient client)
        {
            bool inTransaction = false;
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                try
                {
                    while (true)
                    {
                        MemoryStream message = new MemoryStream();
                        byte type = 0;
                        byte[] header = new byte[8];
                        do
                        {
                            if (!await ReadExactlyAsync(stream, header))
                            {
                                return;
                            }
                            type = header[0];
                            byte[] payload = new byte[(header[2] << 8 | header[3]) - 8];
                            if (!await ReadExactlyAsync(stream, payload))
                            {
                                return;
                            }
                            message.Write(payload);
                        } while ((header[1] & 0x01) == 0);

                        if (!inTransaction)
                        {
                            await turn.WaitAsync();
                        }
                        byte[] reply;
                        try
                        {
                            // An attention packet (0x06) gets a DONE with the attention bit and
                            // nothing is cancelled, since each request has finished before the
                            // next is read; in SQL Server it stops the running batch.
                            reply = type switch
                            {
                                0x12 => Prelogin(),
                                0x10 => Login(),
                                0x01 => Execute(Batch(message.ToArray())),
                                0x03 => Execute(Rpc(message.ToArray())),
                                0x0E => Transaction(message.ToArray(), ref inTransaction),
                                0x06 => Done(0x20, 0, 0),
                                _ => null
                            };
                        }
                        finally
                        {
                            if (!inTransaction)
                            {
                                turn.Release();
                            }
                        }
                        if (reply == null)
                        {
                            return;
                        }
                        await WritePacketsAsync(stream, reply);
                    }
                }
                catch (IOException)
                {
                }
                finally
                {
                    if (inTransaction)
                    {
                        Run("ROLLBACK");
                        turn.Release();
                    }
                }
            }
        }

        private static async Task<bool> ReadExactlyAsync(Stream stream, byte[] buffer)
        {
            try
            {
                await stream.ReadExactlyAsync(buffer);
                return true;
            }
            catch (EndOfStreamException)
            {
                return false;
            }
        }

        private static async Task WritePacketsAsync(Stream stream, byte[] reply)
        {
            int offset = 0;
            byte id = 1;
            do
            {
                int size = Math.Min(PacketSize - 8, reply.Length - offset);
                bool last = offset + size == reply.Length;
                byte[] packet = new byte[size + 8];
                packet[0] = 0x04;
                packet[1] = (byte)(last ? 0x01 : 0x00);
                packet[2] = (byte)((size + 8) >> 8);
                packet[3] = (byte)(size + 8);
                packet[6] = id++;
                Array.Copy(reply, offset, packet, 8, size);
                await stream.WriteAsync(packet);
                offset += size;
            } while (offset < reply.Length);
        }

        // Pre-login: version, encryption not supported (no TLS), instance, MARS off.
        private static byte[] Prelogin()
        {
            byte[][] options = { new byte[] { 0x0F, 0x00, 0x07, 0xD0, 0x00, 0x00 }, new byte[] { 0x02 }, new byte[] { 0x00 }, new byte[] { 0x00 } };
            byte[] ids = { 0x00, 0x01, 0x02, 0x04 };
            MemoryStream ms = new MemoryStream();
            int offset = options.Length * 5 + 1;
            for (int i = 0; i < options.Length; i++)
            {
                ms.Write(new byte[] { ids[i], (byte)(offset >> 8), (byte)offset, 0, (byte)options[i].Length });
                offset += options[i].Length;
            }
            ms.WriteByte(0xFF);
            foreach (byte[] option in options)
            {
                ms.Write(option);
            }
            return ms.ToArray();
        }

        // Login: the collation, LOGINACK for TDS 7.4 and DONE; any user and password is taken.
        private static byte[] Login()
        {
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write(new byte[] { 0xE3, 0x08, 0x00, 0x07, 0x05 });
            w.Write(Collation);
            w.Write((byte)0x00);
            string name = "SqlServerStandIn";
            w.Write((byte)0xAD);
            w.Write((ushort)(1 + 4 + 1 + name.Length * 2 + 4));
            w.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04 });
            WriteBVarChar(w, name);
            w.Write(new byte[] { 0x0F, 0x00, 0x07, 0xD0 });
            w.Write(Done(0, 0, 0));
            return ms.ToArray();
        }

        private static (string, Dictionary<string, object>) Batch(byte[] message)
        {
            int start = BitConverter.ToInt32(message, 0);
            return (Encoding.Unicode.GetString(message, start, message.Length - start), new Dictionary<string, object>());
        }

        // sp_executesql: @stmt, @params (skipped), then the named parameters.
        private static (string, Dictionary<string, object>) Rpc(byte[] message)
        {
            int p = BitConverter.ToInt32(message, 0);
            ushort nameLength = BitConverter.ToUInt16(message, p);
            // The procedure name or id is skipped without being checked, and every call is read as
            // sp_executesql: the first parameter is taken as the statement and the second is
            // dropped. SQL Server instead runs the procedure that was named.
            p += 2 + (nameLength == 0xFFFF ? 2 : nameLength * 2) + 2;
            string statement = null;
            Dictionary<string, object> parameters = new Dictionary<string, object>();
            for (int index = 0; p < message.Length; index++)
            {
                string name = Encoding.Unicode.GetString(message, p + 1, message[p] * 2);
                p += 1 + message[p] * 2 + 1;
                object value = ReadValue(message, ref p);
                if (index == 0)
                {
                    statement = (string)value;
                }
                else if (index > 1)
                {
                    parameters[name] = value;
                }
            }
            return (statement, parameters);
        }

        private static object ReadValue(byte[] m, ref int p)
        {
            byte type = m[p++];
            int length;
            switch (type)
            {
                case 0x26: // INTN
                case 0x68: // BITN
                case 0x6D: // FLTN
                case 0x24: // GUID
                case 0x6F: // DATETIMN
                    length = m[p + 1];
                    p += 2;
                    if (length == 0)
                    {
                        return null;
                    }
                    object value = type switch
                    {
                        0x26 => length switch { 1 => m[p], 2 => BitConverter.ToInt16(m, p), 4 => BitConverter.ToInt32(m, p), _ => BitConverter.ToInt64(m, p) },
                        0x68 => m[p] != 0 ? 1L : 0L,
                        0x6D => length == 4 ? BitConverter.ToSingle(m, p) : BitConverter.ToDouble(m, p),
                        0x24 => new Guid(new ReadOnlySpan<byte>(m, p, 16)),
                        _ => BaseDate.AddDays(BitConverter.ToInt32(m, p)).AddTicks((long)Math.Round(BitConverter.ToUInt32(m, p + 4) * 10000000.0 / 300))
                    };
                    p += length;
                    return value;
                case 0x6A: // DECIMALN
                case 0x6C: // NUMERICN
                    byte scale = m[p + 2];
                    length = m[p + 3];
                    p += 4;
                    if (length == 0)
                    {
                        return null;
                    }
                    decimal number = (decimal)new BigInteger(new ReadOnlySpan<byte>(m, p + 1, length - 1), isUnsigned: true) / (decimal)Math.Pow(10, scale);
                    bool negative = m[p] == 0;
                    p += length;
                    return negative ? -number : number;
                case 0xA7: // BIGVARCHR
                case 0xAF: // BIGCHAR
                case 0xE7: // NVARCHAR
                case 0xEF: // NCHAR
                    length = BitConverter.ToUInt16(m, p + 7);
                    p += 9;
                    return length == 0xFFFF ? null : Text(type, m, ref p, length);
                case 0x23: // TEXT
                case 0x63: // NTEXT
                    length = BitConverter.ToInt32(m, p + 9);
                    p += 13;
                    return length < 0 ? null : Text(type, m, ref p, length);
                default:
                    // Parameters of any type not listed here make Rpc throw before Execute is
                    // reached, and the connection closes, where SQL Server takes them.
                    throw new NotSupportedException($"TDS type 0x{type:X2} is not supported.");
            }
        }

        private static string Text(byte type, byte[] m, ref int p, int length)
        {
            string text = (type == 0xE7 || type == 0xEF || type == 0x63 ? Encoding.Unicode : Encoding.Latin1).GetString(m, p, length);
            p += length;
            return text;
        }

        private void Run(string statement)
        {
            using (SqliteCommand cmd = new SqliteCommand(statement, db))
            {
                cmd.ExecuteNonQuery();
            }
        }

        // Transaction manager request: begin (5), commit (7) or rollback (8) of a local
        // transaction, answered with its ENVCHANGE (8, 9 or 10) and DONE.
        private byte[] Transaction(byte[] message, ref bool inTransaction)
        {
            ushort request = BitConverter.ToUInt16(message, BitConverter.ToInt32(message, 0));
            // Every transaction gets descriptor 1, where SQL Server gives each its own. The
            // descriptors that clients send back in request headers are not read, since Batch and
            // Rpc skip the headers by their total length.
            byte[] descriptor = BitConverter.GetBytes(1L);
            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            w.Write((byte)0xE3);
            w.Write((ushort)11);
            switch (request)
            {
                case 5:
                    // The isolation level and name sent with a begin request are not read;
                    // SQLite's BEGIN runs at its own level, unlike SQL Server, which applies the
                    // level requested.
                    Run("BEGIN");
                    inTransaction = true;
                    w.Write(new byte[] { 8, 8 });
                    w.Write(descriptor);
                    w.Write((byte)0);
                    break;
                case 7:
                case 8:
                    Run(request == 7 ? "COMMIT" : "ROLLBACK");
                    inTransaction = false;
                    w.Write(new byte[] { (byte)(request == 7 ? 9 : 10), 0, 8 });
                    w.Write(descriptor);
                    break;
                default:
                    // Other requests, such as save points, throw here and close the connection,
                    // where SQL Server carries them out.
                    throw new NotSupportedException($"Transaction request {request} is not supported.");
            }
            w.Write(Done(0, 0, 0));
            return ms.ToArray();
        }

        private byte[] Execute((string Sql, Dictionary<string, object> Parameters) request)
        {
            List<StatementResult> results = new List<StatementResult>();
            string error = null;
            try
            {
                // The first failing statement ends the batch; the results of earlier statements
                // are still sent before the error. In SQL Server many errors end only their
                // statement and the batch goes on.
                TSqlRunner.Run(db, request.Sql, request.Parameters, results);
            }
            catch (Exception ex)
            {
                error = ex.Message;
            }

            MemoryStream ms = new MemoryStream();
            BinaryWriter w = new BinaryWriter(ms);
            foreach (StatementResult result in results)
            {
                if (result.Rows != null)
                {
                    WriteResultSet(w, result);
                }
                w.Write(Done(0x10 | 0x01, (ushort)(result.Rows != null ? 0xC1 : 0), result.Count));
            }
            if (error != null)
            {
                w.Write((byte)0xAA);
                long lengthAt = ms.Position;
                w.Write((ushort)0);
                // Every error is sent with number 50000, state 1 and class 16, and the exception's
                // message as its text. SQL Server gives each kind of error its own number (2627
                // for a duplicate key, for example), so client code that branches on the number
                // sees only 50000.
                w.Write(50000);
                w.Write((byte)1);
                w.Write((byte)16);
                w.Write((ushort)error.Length);
                w.Write(Encoding.Unicode.GetBytes(error));
                WriteBVarChar(w, "SqlServerStandIn");
                WriteBVarChar(w, "");
                w.Write(1);
                long end = ms.Position;
                ms.Position = lengthAt;
                w.Write((ushort)(end - lengthAt - 2));
                ms.Position = end;
            }
            w.Write(Done((ushort)(error != null ? 0x02 : 0), 0, 0));
            return ms.ToArray();
        }

        private static byte[] Done(ushort status, ushort command, long count)
        {
            byte[] done = new byte[13];
            done[0] = 0xFD;
            BitConverter.TryWriteBytes(new Span<byte>(done, 1, 2), status);
            BitConverter.TryWriteBytes(new Span<byte>(done, 3, 2), command);
            BitConverter.TryWriteBytes(new Span<byte>(done, 5, 8), count);
            return done;
        }

        private static void WriteBVarChar(BinaryWriter w, string text)
        {
            w.Write((byte)text.Length);
            w.Write(Encoding.Unicode.GetBytes(text));
        }

        /// <summary>
        /// The TDS type of a column from its declared type (SQLite's own for expressions).
        /// </summary>
        private static string Kind(string declared)
        {
            // The column types a client sees differ from SQL Server's. date comes as datetime;
            // money and numeric come as decimal with precision 38. Every type not listed, varchar
            // and binary among them, is sent as nvarchar of up to 8000 bytes.
            switch (declared)
            {
                case "uniqueidentifier": return "guid";
                case "tinyint": return "int1";
                case "smallint": return "int2";
                case "int": return "int4";
                case "bigint":
                case "integer": return "int8";
                case "bit": return "bit";
                case "datetime":
                case "date": return "datetime";
                case "decimal":
                case "numeric":
                case "money": return "decimal";
                case "float":
                case "real": return "float";
                default: return "nvarchar";
            }
        }

        private static void WriteResultSet(BinaryWriter w, StatementResult result)
        {
            int columns = result.Names.Length;
            string[] kinds = new string[columns];
            byte[] scales = new byte[columns];
            w.Write((byte)0x81);
            w.Write((ushort)columns);
            for (int i = 0; i < columns; i++)
            {
                kinds[i] = Kind(result.Types[i]);
                w.Write(0u);
                w.Write((ushort)0x0001);
                switch (kinds[i])
                {
                    case "guid": w.Write(new byte[] { 0x24, 16 }); break;
                    case "int1": w.Write(new byte[] { 0x26, 1 }); break;
                    case "int2": w.Write(new byte[] { 0x26, 2 }); break;
                    case "int4": w.Write(new byte[] { 0x26, 4 }); break;
                    case "int8": w.Write(new byte[] { 0x26, 8 }); break;
                    case "bit": w.Write(new byte[] { 0x68, 1 }); break;
                    case "datetime": w.Write(new byte[] { 0x6F, 8 }); break;
                    case "float": w.Write(new byte[] { 0x6D, 8 }); break;
                    case "decimal":
                        foreach (object[] row in result.Rows)
                        {
                            if (!(row[i] is DBNull))
                            {
                                // The scale sent is the largest found among this result's values,
                                // not the column's declared scale as in SQL Server. For example,
                                // values 1.5 and 2.25 give scale 2, so 1.5 is sent as 150 and read
                                // back as 1.50.
                                scales[i] = Math.Max(scales[i], Convert.ToDecimal(row[i], CultureInfo.InvariantCulture).Scale);
                            }
                        }
                        w.Write(new byte[] { 0x6C, 17, 38, scales[i] });
                        break;
                    default:
                        w.Write((byte)0xE7);
                        w.Write((ushort)8000);
                        w.Write(Collation);
                        break;
                }
                WriteBVarChar(w, result.Names[i]);
            }
            foreach (object[] row in result.Rows)
            {
                w.Write((byte)0xD1);
                for (int i = 0; i < columns; i++)
                {
                    WriteValue(w, kinds[i], scales[i], row[i]);
                }
            }
        }

        private static void WriteValue(BinaryWriter w, string kind, byte scale, object value)
        {
            if (value is DBNull)
            {
                if (kind == "nvarchar")
                {
                    w.Write((ushort)0xFFFF);
                }
                else
                {
                    w.Write((byte)0);
                }
                return;
            }
            CultureInfo invariant = CultureInfo.InvariantCulture;
            switch (kind)
            {
                case "guid":
                    w.Write((byte)16);
                    w.Write((value is byte[] bytes ? new Guid(bytes) : Guid.Parse(value.ToString())).ToByteArray());
                    break;
                case "int1": w.Write((byte)1); w.Write(Convert.ToByte(value)); break;
                case "int2": w.Write((byte)2); w.Write(Convert.ToInt16(value)); break;
                case "int4": w.Write((byte)4); w.Write(Convert.ToInt32(value)); break;
                case "int8": w.Write((byte)8); w.Write(Convert.ToInt64(value)); break;
                case "bit": w.Write((byte)1); w.Write((byte)(Convert.ToInt64(value) != 0 ? 1 : 0)); break;
                case "float": w.Write((byte)8); w.Write(Convert.ToDouble(value, invariant)); break;
                case "datetime":
                    DateTime time = value is string text ? DateTime.Parse(text, invariant) : Convert.ToDateTime(value, invariant);
                    w.Write((byte)8);
                    w.Write((time.Date - BaseDate).Days);
                    w.Write((uint)Math.Round(time.TimeOfDay.Ticks * 300.0 / 10000000));
                    break;
                case "decimal":
                    decimal number = Convert.ToDecimal(value, invariant);
                    byte[] magnitude = new byte[16];
                    new BigInteger(Math.Abs(number) * (decimal)Math.Pow(10, scale)).TryWriteBytes(magnitude, out _, isUnsigned: true);
                    w.Write((byte)17);
                    w.Write((byte)(number < 0 ? 0 : 1));
                    w.Write(magnitude);
                    break;
                default:
                    byte[] chars = Encoding.Unicode.GetBytes(Convert.ToString(value, invariant));
                    w.Write((ushort)chars.Length);
                    w.Write(chars);
                    break;
            }
        }
    }
}
