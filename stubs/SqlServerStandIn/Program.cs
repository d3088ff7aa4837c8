// A stand-in for Microsoft SQL Server, for running and testing DatabaseSample where SQL Server
// cannot run. It answers System.Data.SqlClient over TDS 7.4 without encryption (prelogin, login,
// SQL batches and sp_executesql calls, with int and nvarchar values) and hands the SQL to SQLite,
// in one in-memory database for the life of the process.
// Start: SqlServerStandIn PORT SCHEMA_FILE
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    public class Program
    {
        static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };
        static readonly SqliteConnection Database = new SqliteConnection("Data Source=:memory:");

        public static void Main(string[] args)
        {
            int port = int.Parse(args[0]);
            Database.Open();
            using (var command = new SqliteCommand(Translate(File.ReadAllText(args[1])), Database))
                command.ExecuteNonQuery();

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("SqlServerStandIn listening on port " + port);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// T-SQL that SQLite reads otherwise: an identity key becomes SQLite's own numbering key,
        /// which like SQL Server's never hands out the id of a deleted row again, and + beside a
        /// string literal becomes ||.
        /// </summary>
        static string Translate(string sql)
        {
            sql = Regex.Replace(sql, @"\bINT\s+IDENTITY\s*\(\s*1\s*,\s*1\s*\)\s+PRIMARY\s+KEY", "INTEGER PRIMARY KEY AUTOINCREMENT", RegexOptions.IgnoreCase);
            return Regex.Replace(sql, @"(?<=')\s*\+|\+(?=\s*')", " ||");
        }

        static void Serve(TcpClient client)
        {
            using (client)
            {
                NetworkStream stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        int type;
                        byte[] message = ReadMessage(stream, out type);
                        var reply = new BinaryWriter(new MemoryStream());
                        if (type == 0x12)
                            PreLogin(reply);
                        else if (type == 0x10)
                            Login(reply);
                        else if (type == 0x01)
                            Batch(message, reply);
                        else if (type == 0x03)
                            Rpc(message, reply);
                        Send(stream, ((MemoryStream)reply.BaseStream).ToArray());
                    }
                }
                catch (IOException)
                {
                    // The client closed the connection.
                }
            }
        }

        /// <summary>
        /// Reads packets up to the one whose status marks the end of the message.
        /// </summary>
        static byte[] ReadMessage(Stream stream, out int type)
        {
            var message = new MemoryStream();
            byte[] header = new byte[8];
            do
            {
                stream.ReadExactly(header);
                byte[] data = new byte[(header[2] << 8 | header[3]) - 8];
                stream.ReadExactly(data);
                message.Write(data);
            } while ((header[1] & 0x01) == 0);
            type = header[0];
            return message.ToArray();
        }

        static void Send(Stream stream, byte[] reply)
        {
            byte id = 1;
            for (int at = 0; ; at += 4088)
            {
                int size = Math.Min(4088, reply.Length - at);
                bool last = at + size == reply.Length;
                stream.Write(new byte[] { 0x04, (byte)(last ? 1 : 0), (byte)((size + 8) >> 8), (byte)(size + 8), 0, 0, id++, 0 });
                stream.Write(reply, at, size);
                if (last)
                    return;
            }
        }

        static void PreLogin(BinaryWriter reply)
        {
            // Options with big-endian offset and length: VERSION, ENCRYPTION, INSTOPT, THREADID,
            // MARS; then their data: a version, encryption not supported, 0, nothing, MARS off.
            reply.Write(new byte[] { 0x00, 0, 26, 0, 6, 0x01, 0, 32, 0, 1, 0x02, 0, 33, 0, 1, 0x03, 0, 34, 0, 0, 0x04, 0, 34, 0, 1, 0xFF,
                16, 0, 0, 0, 0, 0, 0x02, 0x00, 0x00 });
        }

        /// <summary>
        /// Answers every login the same way without reading the login packet, so the user, password
        /// and requested database are all ignored and the session always reports DatabaseSample,
        /// whereas SQL Server checks the credentials and switches to the database the client asked
        /// for.
        /// </summary>
        static void Login(BinaryWriter reply)
        {
            Token(reply, 0xE3, body => { body.Write((byte)1); body.Write(BVarChar("DatabaseSample")); body.Write(BVarChar("master")); });
            Token(reply, 0xE3, body => { body.Write(new byte[] { 7, 5 }); body.Write(Collation); body.Write((byte)0); });
            Token(reply, 0xAD, body =>
            {
                body.Write(new byte[] { 1, 0x74, 0x00, 0x00, 0x04 });
                body.Write(BVarChar("SqlServerStandIn"));
                body.Write(new byte[] { 16, 0, 0, 0 });
            });
            Done(reply, 0xFD, 0, 0);
        }

        static void Batch(byte[] message, BinaryWriter reply)
        {
            int start = BitConverter.ToInt32(message, 0);
            Execute(Encoding.Unicode.GetString(message, start, message.Length - start), new List<SqliteParameter>(), reply, 0xFD);
        }

        /// <summary>
        /// sp_executesql: the statement, its declarations, then the values by name.
        /// </summary>
        static void Rpc(byte[] message, BinaryWriter reply)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            // ALL_HEADERS (its length counts itself), then 0xFFFF, procedure id 10, option flags.
            reader.ReadBytes(reader.ReadInt32() - 4 + 6);
            var parameters = new List<SqliteParameter>();
            while (reader.BaseStream.Position < message.Length)
            {
                string name = Encoding.Unicode.GetString(reader.ReadBytes(reader.ReadByte() * 2));
                reader.ReadByte();
                parameters.Add(new SqliteParameter(name, ReadValue(reader) ?? DBNull.Value));
            }
            // Takes the call to be sp_executesql, with the statement first and its declarations
            // second, and never checks the procedure id; SQL Server runs whichever procedure the
            // request names.
            Execute((string)parameters[0].Value, parameters.Skip(2).ToList(), reply, 0xFF);
            reply.Write((byte)0x79);
            reply.Write(0);
            Done(reply, 0xFE, 0, 0);
        }

        static object ReadValue(BinaryReader reader)
        {
            byte type = reader.ReadByte();
            if (type == 0x26)
            {
                reader.ReadByte();
                return reader.ReadByte() == 0 ? null : (object)reader.ReadInt32();
            }
            int max = type == 0x63 ? reader.ReadInt32() : reader.ReadUInt16();
            reader.ReadBytes(5);
            if (type == 0x63)
            {
                int length = reader.ReadInt32();
                return length == -1 ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
            }
            if (max != 0xFFFF)
            {
                int length = reader.ReadUInt16();
                return length == 0xFFFF ? null : Encoding.Unicode.GetString(reader.ReadBytes(length));
            }
            if (reader.ReadUInt64() == ulong.MaxValue)
                return null;
            var text = new MemoryStream();
            for (int chunk; (chunk = reader.ReadInt32()) != 0; )
                text.Write(reader.ReadBytes(chunk));
            return Encoding.Unicode.GetString(text.ToArray());
        }

        /// <summary>
        /// Runs the statement and reads its rows to the end under the one lock; a failure
        /// answers an error as SQL Server would.
        /// </summary>
        static void Execute(string sql, List<SqliteParameter> parameters, BinaryWriter reply, byte done)
        {
            var result = new BinaryWriter(new MemoryStream());
            try
            {
                // All client connections share the one SQLite connection and run one statement at
                // a time under this lock, so sessions are not kept apart as they are in SQL
                // Server.
                lock (Database)
                {
                    using (var command = new SqliteCommand(Translate(sql), Database))
                    {
                        command.Parameters.AddRange(parameters);
                        using (SqliteDataReader reader = command.ExecuteReader())
                        {
                            long rows = reader.RecordsAffected;
                            if (reader.FieldCount > 0)
                            {
                                ColMetaData(reader, result);
                                for (rows = 0; reader.Read(); rows++)
                                    Row(reader, result);
                            }
                            Done(result, done, 0x10, rows);
                        }
                    }
                }
                reply.Write(((MemoryStream)result.BaseStream).ToArray());
            }
            catch (Exception e)
            {
                Token(reply, 0xAA, body =>
                {
                    // Every failure goes out as error number 50000, state 1 and class 16, with the
                    // SQLite message as its text; SQL Server sends the number, state and class of
                    // the specific error it hit.
                    body.Write(50000);
                    body.Write(new byte[] { 1, 16 });
                    body.Write((ushort)e.Message.Length);
                    body.Write(Encoding.Unicode.GetBytes(e.Message));
                    body.Write(BVarChar("SqlServerStandIn"));
                    body.Write(BVarChar(""));
                    body.Write(1);
                });
                Done(reply, 0xFD, 0x02, 0);
            }
        }

        /// <summary>
        /// Columns declared INT go as 4-byte INTN, all others as NVARCHAR.
        /// </summary>
        static bool IsInt(SqliteDataReader reader, int i)
        {
            return reader.GetDataTypeName(i).StartsWith("INT", StringComparison.OrdinalIgnoreCase);
        }

        static void ColMetaData(SqliteDataReader reader, BinaryWriter reply)
        {
            reply.Write((byte)0x81);
            reply.Write((ushort)reader.FieldCount);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                reply.Write(0);
                reply.Write((ushort)1);
                if (IsInt(reader, i))
                    reply.Write(new byte[] { 0x26, 4 });
                else
                {
                    reply.Write((byte)0xE7);
                    reply.Write((ushort)8000);
                    reply.Write(Collation);
                }
                reply.Write(BVarChar(reader.GetName(i)));
            }
        }

        static void Row(SqliteDataReader reader, BinaryWriter reply)
        {
            reply.Write((byte)0xD1);
            for (int i = 0; i < reader.FieldCount; i++)
            {
                bool isNull = reader.IsDBNull(i);
                if (IsInt(reader, i))
                {
                    reply.Write((byte)(isNull ? 0 : 4));
                    if (!isNull)
                        reply.Write(Convert.ToInt32(reader.GetValue(i)));
                }
                else if (isNull)
                    reply.Write((ushort)0xFFFF);
                else
                {
                    byte[] text = Encoding.Unicode.GetBytes(Convert.ToString(reader.GetValue(i), CultureInfo.InvariantCulture));
                    reply.Write((ushort)text.Length);
                    reply.Write(text);
                }
            }
        }

        static void Done(BinaryWriter reply, byte token, ushort status, long rows)
        {
            reply.Write(token);
            reply.Write(status);
            reply.Write((ushort)0);
            reply.Write(rows);
        }

        /// <summary>
        /// A token whose body follows its 2-byte length.
        /// </summary>
        static void Token(BinaryWriter reply, byte token, Action<BinaryWriter> write)
        {
            var body = new MemoryStream();
            write(new BinaryWriter(body));
            reply.Write(token);
            reply.Write((ushort)body.Length);
            reply.Write(body.ToArray());
        }

        static byte[] BVarChar(string text)
        {
            return new[] { (byte)text.Length }.Concat(Encoding.Unicode.GetBytes(text)).ToArray();
        }
    }
}
