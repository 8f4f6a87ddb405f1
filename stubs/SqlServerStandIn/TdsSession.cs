// Stand-in for Microsoft SQL Server: one client connection speaking TDS 7.4 (prelogin, login, SQL batch, RPC, attention).
using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Sockets;
using System.Text;
using Microsoft.Data.Sqlite;

namespace SqlServerStandIn
{
    internal class RpcParameter
    {
        public string Name { get; set; }
        public bool IsOutput { get; set; }
        public object Value { get; set; }
    }

    internal class TdsSession
    {
        private const int PacketSize = 4096;

        private readonly TcpClient client;
        private readonly string folder;
        private SqliteConnection db;

        public TdsSession(TcpClient client, string folder)
        {
            this.client = client;
            this.folder = folder;
        }

        public void Run()
        {
            try
            {
                NetworkStream stream = client.GetStream();
                byte type;
                byte[] message;
                while (ReadMessage(stream, out type, out message))
                {
                    TdsWriter reply = new TdsWriter();
                    switch (type)
                    {
                        case 0x12:
                            reply.PreloginReply();
                            break;
                        case 0x10:
                            Login(message, reply);
                            break;
                        case 0x01:
                            int start = SkipAllHeaders(message);
                            new TSqlBatch(db).Execute(Encoding.Unicode.GetString(message, start, message.Length - start), reply);
                            break;
                        case 0x03:
                            Rpc(message, reply);
                            break;
                        case 0x06:
                            // Attention gets a DONE with the attention bit, but nothing is
                            // cancelled, since each request has been answered before the next
                            // message is read. SQL Server, by contrast, stops the running request.
                            reply.Done(0xFD, 0x20, 0, 0);
                            break;
                        default:
                            reply.Error(50000, "Unsupported TDS message type " + type + ".");
                            reply.Done(0xFD, 0x02, 0, 0);
                            break;
                    }
                    reply.Send(stream, PacketSize);
                }
            }
            catch (IOException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (SocketException)
            {
            }
            finally
            {
                if (db != null)
                {
                    db.Dispose();
                }
                client.Dispose();
            }
        }

        public void Close()
        {
            client.Dispose();
        }

        // Reads packets until the one with the end-of-message bit (0x01).
        private static bool ReadMessage(Stream stream, out byte type, out byte[] message)
        {
            MemoryStream body = new MemoryStream();
            byte[] header = new byte[8];
            type = 0;
            message = null;
            while (true)
            {
                if (!ReadExactly(stream, header, 8))
                {
                    return false;
                }
                type = header[0];
                byte[] data = new byte[((header[2] << 8) | header[3]) - 8];
                if (!ReadExactly(stream, data, data.Length))
                {
                    return false;
                }
                body.Write(data, 0, data.Length);
                if ((header[1] & 0x01) != 0)
                {
                    message = body.ToArray();
                    return true;
                }
            }
        }

        private static bool ReadExactly(Stream stream, byte[] data, int count)
        {
            int done = 0;
            while (done < count)
            {
                int read = stream.Read(data, done, count - done);
                if (read <= 0)
                {
                    return false;
                }
                done += read;
            }
            return true;
        }

        private static int SkipAllHeaders(byte[] message)
        {
            return BitConverter.ToInt32(message, 0);
        }

        private void Login(byte[] message, TdsWriter reply)
        {
            // Only the database name is read from the login packet. The user name, the password
            // and the other login fields are ignored, so any credentials are accepted, unlike SQL
            // Server.
            int offset = BitConverter.ToUInt16(message, 68);
            int length = BitConverter.ToUInt16(message, 70);
            string database = Encoding.Unicode.GetString(message, offset, length * 2);
            string path = Path.Combine(folder, database + ".db");
            if (database.Length == 0 || !File.Exists(path))
            {
                reply.Error(4060, "Cannot open database \"" + database + "\" requested by the login. The login failed.");
                reply.Done(0xFD, 0x02, 0, 0);
                return;
            }
            SqliteConnectionStringBuilder builder = new SqliteConnectionStringBuilder();
            builder.DataSource = path;
            builder.Mode = SqliteOpenMode.ReadWrite;
            // Foreign keys are not enforced, so inserts and deletes that SQL Server would reject
            // for a constraint succeed here.
            builder.ForeignKeys = false;
            builder.Pooling = false;
            db = new SqliteConnection(builder.ToString());
            db.Open();
            reply.LoginAck(database);
        }

        private void Rpc(byte[] message, TdsWriter reply)
        {
            int pos = SkipAllHeaders(message);
            int nameLength = BitConverter.ToUInt16(message, pos);
            pos += 2;
            string name = Encoding.Unicode.GetString(message, pos, nameLength * 2);
            pos += nameLength * 2 + 2;
            List<RpcParameter> parameters = new List<RpcParameter>();
            Guid? result;
            int rows;
            try
            {
                while (pos < message.Length && message[pos] != 0x80 && message[pos] != 0xFF)
                {
                    RpcParameter parameter = new RpcParameter();
                    int length = message[pos++];
                    parameter.Name = Encoding.Unicode.GetString(message, pos, length * 2);
                    pos += length * 2;
                    parameter.IsOutput = (message[pos++] & 0x01) != 0;
                    parameter.Value = ReadValue(message, ref pos);
                    parameters.Add(parameter);
                }
                result = StoredProcedures.Execute(db, name, parameters, out rows);
            }
            catch (Exception ex)
            {
                // Every error other than an unknown procedure carries number 50000, unlike SQL
                // Server, which uses its own error numbers.
                reply.Error(ex is ProcedureNotFoundException ? 2812 : 50000, ex.Message);
                reply.Done(0xFE, 0x02, 0, 0);
                return;
            }
            // The return status is always 0, and every output parameter gets the same Guid that
            // StoredProcedures.Execute returned. SQL Server, by contrast, returns whatever the
            // procedure set for each parameter.
            reply.Done(0xFF, 0x11, 0xC5, rows);
            reply.ReturnStatus(0);
            for (int i = 0; i < parameters.Count; i++)
            {
                if (parameters[i].IsOutput)
                {
                    reply.ReturnGuid(i, parameters[i].Name, result);
                }
            }
            reply.Done(0xFE, 0, 0, 0);
        }

        // TYPE_INFO followed by the value, for the types System.Data.SqlClient sends.
        private static object ReadValue(byte[] m, ref int pos)
        {
            byte type = m[pos++];
            if (type == 0x26 || type == 0x68 || type == 0x6D || type == 0x6F || type == 0x24)
            {
                pos++; // max length
                int length = m[pos++];
                int at = pos;
                pos += length;
                if (length == 0)
                {
                    return null;
                }
                switch (type)
                {
                    case 0x26:
                        return length == 1 ? m[at] : length == 2 ? BitConverter.ToInt16(m, at) : length == 4 ? BitConverter.ToInt32(m, at) : (object)BitConverter.ToInt64(m, at);
                    case 0x68:
                        return m[at] != 0;
                    case 0x6D:
                        return length == 4 ? BitConverter.ToSingle(m, at) : BitConverter.ToDouble(m, at);
                    case 0x6F:
                        return new DateTime(1900, 1, 1).AddDays(BitConverter.ToInt32(m, at)).AddMilliseconds(Math.Round(BitConverter.ToUInt32(m, at + 4) * 10 / 3.0));
                    default:
                        byte[] guid = new byte[16];
                        Array.Copy(m, at, guid, 0, 16);
                        return new Guid(guid);
                }
            }
            if (type == 0xE7 || type == 0xA7 || type == 0xA5)
            {
                int maxLength = BitConverter.ToUInt16(m, pos);
                pos += type == 0xA5 ? 2 : 7;
                byte[] data = maxLength == 0xFFFF ? ReadPlp(m, ref pos) : ReadShortData(m, ref pos);
                if (data == null)
                {
                    return null;
                }
                return type == 0xE7 ? Encoding.Unicode.GetString(data) : type == 0xA7 ? Encoding.Latin1.GetString(data) : (object)data;
            }
            // Any parameter type outside these few, such as decimal or datetime2, fails the whole
            // call here, while SQL Server accepts such types.
            throw new NotSupportedException("TDS parameter type 0x" + type.ToString("X2") + " is not supported.");
        }

        private static byte[] ReadShortData(byte[] m, ref int pos)
        {
            int length = BitConverter.ToUInt16(m, pos);
            pos += 2;
            if (length == 0xFFFF)
            {
                return null;
            }
            byte[] data = new byte[length];
            Array.Copy(m, pos, data, 0, length);
            pos += length;
            return data;
        }

        private static byte[] ReadPlp(byte[] m, ref int pos)
        {
            ulong total = BitConverter.ToUInt64(m, pos);
            pos += 8;
            if (total == ulong.MaxValue)
            {
                return null;
            }
            MemoryStream data = new MemoryStream();
            while (true)
            {
                int chunk = BitConverter.ToInt32(m, pos);
                pos += 4;
                if (chunk == 0)
                {
                    return data.ToArray();
                }
                data.Write(m, pos, chunk);
                pos += chunk;
            }
        }
    }
}
