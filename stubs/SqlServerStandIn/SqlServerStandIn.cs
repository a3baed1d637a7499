// SqlServerStandIn: a stand-in for SQL Server, not a database. SQL Server can't be had on the
// machines this project is built on, so this lets ResxLoader's DatabaseResxWriter run against
// something. It listens on 127.0.0.1 and speaks just enough of TDS 7.4, without TLS, for
// SqlConnection.Open, ChangeDatabase, ExecuteNonQuery of a text batch or of a stored-procedure
// call, and Close. It prints each batch's text, and each procedure call's name with every
// parameter's name and value, then answers with success. It runs no SQL and keeps nothing.
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStandIn
{
    public class StandInServer
    {
        private const byte c_SqlBatch = 0x01;
        private const byte c_Rpc = 0x03;
        private const byte c_Reply = 0x04;
        private const byte c_Login7 = 0x10;
        private const byte c_PreLogin = 0x12;
        private const byte c_Done = 0xFD;
        private const byte c_DoneProc = 0xFE;
        private const string c_ServerName = "SqlServerStandIn";

        /// <summary>
        /// Options VERSION (15.0) and ENCRYPTION = 0x02, not supported, so the client keeps to plain TCP.
        /// </summary>
        private static readonly byte[] s_PreLoginReply = { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF, 0x0F, 0x00, 0x00, 0x00, 0x00, 0x00, 0x02 };

        /// <summary>
        /// ENVCHANGE type 7: the collation, which the client needs for procedure parameters.
        /// </summary>
        private static readonly byte[] s_CollationChange = { 0xE3, 0x08, 0x00, 0x07, 0x05, 0x09, 0x04, 0xD0, 0x00, 0x34, 0x00 };

        private readonly TcpListener m_Listener;
        private readonly TextWriter m_Output;

        /// <summary>
        /// Starts listening at once; port 0 takes a free port, which Port then gives.
        /// </summary>
        public StandInServer(int port, TextWriter output)
        {
            m_Output = TextWriter.Synchronized(output);
            m_Listener = new TcpListener(IPAddress.Loopback, port);
            m_Listener.Start();
            new Thread(AcceptClients) { IsBackground = true }.Start();
        }

        public int Port
        {
            get { return ((IPEndPoint)m_Listener.LocalEndpoint).Port; }
        }

        public static void Main(string[] args)
        {
            var server = new StandInServer(int.Parse(args[0]), Console.Out);
            Console.WriteLine("SQL Server stand-in listening on 127.0.0.1:{0}", server.Port);
            Thread.Sleep(Timeout.Infinite);
        }

        private void AcceptClients()
        {
            while (true)
            {
                var client = m_Listener.AcceptTcpClient();
                new Thread(() => Serve(client)) { IsBackground = true }.Start();
            }
        }

        /// <summary>
        /// Answers each message in turn until the client closes the connection.
        /// </summary>
        private void Serve(TcpClient client)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        byte type;
                        var message = ReadMessage(stream, out type);
                        var tokens = new MemoryStream();
                        var writer = new BinaryWriter(tokens);
                        switch (type)
                        {
                            case c_PreLogin:
                                writer.Write(s_PreLoginReply);
                                break;
                            case c_Login7:
                                writer.Write(s_CollationChange);
                                WriteLoginAck(writer);
                                WriteDone(writer, c_Done);
                                break;
                            case c_SqlBatch:
                                var headersLength = BitConverter.ToInt32(message, 0);
                                m_Output.WriteLine(Encoding.Unicode.GetString(message, headersLength, message.Length - headersLength));
                                WriteDone(writer, c_Done);
                                break;
                            case c_Rpc:
                                m_Output.WriteLine(ReadProcedureCall(message));
                                WriteDone(writer, c_DoneProc);
                                break;
                            default:
                                return;
                        }

                        var length = 8 + (int)tokens.Length;
                        stream.Write(new byte[] { c_Reply, 0x01, (byte)(length >> 8), (byte)length, 0x00, 0x00, 0x01, 0x00 }, 0, 8);
                        stream.Write(tokens.ToArray(), 0, (int)tokens.Length);
                    }
                }
                catch (IOException)
                {
                    // The client closed the connection.
                }
            }
        }

        /// <summary>
        /// Joins the packets of one message: each has an 8-byte header with the type, the status
        /// (bit 0x01 marks the last packet) and the big-endian length, header included.
        /// </summary>
        private static byte[] ReadMessage(Stream stream, out byte type)
        {
            var message = new MemoryStream();
            var header = new byte[8];
            do
            {
                ReadExactly(stream, header);
                var body = new byte[(header[2] << 8 | header[3]) - 8];
                ReadExactly(stream, body);
                message.Write(body, 0, body.Length);
            }
            while ((header[1] & 0x01) == 0);

            type = header[0];
            return message.ToArray();
        }

        private static void ReadExactly(Stream stream, byte[] buffer)
        {
            for (int read = 0, count; read < buffer.Length; read += count)
            {
                count = stream.Read(buffer, read, buffer.Length - read);
                if (count == 0)
                {
                    throw new EndOfStreamException();
                }
            }
        }

        /// <summary>
        /// LOGINACK: SQL interface, TDS 7.4, the server's name and version.
        /// </summary>
        private static void WriteLoginAck(BinaryWriter writer)
        {
            writer.Write((byte)0xAD);
            writer.Write((short)(10 + 2 * c_ServerName.Length));
            writer.Write(new byte[] { 0x01, 0x74, 0x00, 0x00, 0x04, (byte)c_ServerName.Length });
            writer.Write(Encoding.Unicode.GetBytes(c_ServerName));
            writer.Write(new byte[] { 0x0F, 0x00, 0x00, 0x00 });
        }

        /// <summary>
        /// DONE or DONEPROC with status, command and row count all zero: success.
        /// </summary>
        private static void WriteDone(BinaryWriter writer, byte token)
        {
            writer.Write(token);
            writer.Write(0);
            writer.Write(0L);
        }

        /// <summary>
        /// Gives the procedure's name, then one "@Name = value" line per NVARCHAR parameter.
        /// </summary>
        private static string ReadProcedureCall(byte[] message)
        {
            var reader = new BinaryReader(new MemoryStream(message));
            reader.ReadBytes(reader.ReadInt32() - 4);
            var call = new StringBuilder(ReadString(reader, reader.ReadUInt16()));
            reader.ReadUInt16();
            while (reader.BaseStream.Position < reader.BaseStream.Length)
            {
                var name = ReadString(reader, reader.ReadByte());
                reader.ReadBytes(2);
                var maxLength = reader.ReadUInt16();
                reader.ReadBytes(5);
                call.AppendLine().AppendFormat("{0} = {1}", name, maxLength == 0xFFFF ? ReadPartiallyLengthPrefixed(reader) : ReadValue(reader));
            }

            return call.ToString();
        }

        private static string ReadString(BinaryReader reader, int characters)
        {
            return Encoding.Unicode.GetString(reader.ReadBytes(2 * characters));
        }

        private static string ReadValue(BinaryReader reader)
        {
            var length = reader.ReadUInt16();
            return length == 0xFFFF ? "NULL" : Encoding.Unicode.GetString(reader.ReadBytes(length));
        }

        /// <summary>
        /// A value over 4000 characters: an 8-byte total length, then chunks each led by its 4-byte
        /// length, up to a chunk of length zero.
        /// </summary>
        private static string ReadPartiallyLengthPrefixed(BinaryReader reader)
        {
            if (reader.ReadUInt64() == ulong.MaxValue)
            {
                return "NULL";
            }

            var value = new MemoryStream();
            for (int chunk; (chunk = reader.ReadInt32()) != 0;)
            {
                value.Write(reader.ReadBytes(chunk), 0, chunk);
            }

            return Encoding.Unicode.GetString(value.ToArray());
        }
    }
}
