// Stand-in for Microsoft SQL Server: builds the TDS reply tokens and sends them as packets.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace SqlServerStandIn
{
    internal class TdsWriter
    {
        // LCID 0x0409, SQL_Latin1_General_CP1_CI_AS (sort id 52)
        private static readonly byte[] Collation = { 0x09, 0x04, 0xD0, 0x00, 0x34 };

        private readonly MemoryStream buffer = new MemoryStream();

        public void Byte(int value)
        {
            buffer.WriteByte((byte)value);
        }

        public void UShort(int value)
        {
            Bytes(BitConverter.GetBytes((ushort)value));
        }

        public void Int(int value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        public void Long(long value)
        {
            Bytes(BitConverter.GetBytes(value));
        }

        public void Bytes(byte[] data)
        {
            buffer.Write(data, 0, data.Length);
        }

        public void BVarChar(string text)
        {
            Byte(text.Length);
            Bytes(Encoding.Unicode.GetBytes(text));
        }

        public void UsVarChar(string text)
        {
            UShort(text.Length);
            Bytes(Encoding.Unicode.GetBytes(text));
        }

        public byte[] ToArray()
        {
            return buffer.ToArray();
        }

        // A token whose body is preceded by a USHORT length.
        private void Token(int token, Action<TdsWriter> body)
        {
            TdsWriter inner = new TdsWriter();
            body(inner);
            byte[] data = inner.ToArray();
            Byte(token);
            UShort(data.Length);
            Bytes(data);
        }

        /// <summary>
        /// The prelogin reply is fixed and takes nothing from the client's request, so encryption
        /// is always refused; SQL Server chooses its encryption answer from what the client asks.
        /// </summary>
        public void PreloginReply()
        {
            // VERSION at offset 11 (6 bytes), ENCRYPTION at offset 17 (1 byte), terminator
            Bytes(new byte[] { 0x00, 0x00, 0x0B, 0x00, 0x06, 0x01, 0x00, 0x11, 0x00, 0x01, 0xFF });
            Bytes(new byte[] { 0x10, 0x00, 0x00, 0x00, 0x00, 0x00 });
            Byte(0x02); // ENCRYPT_NOT_SUP
        }

        public void LoginAck(string database)
        {
            Token(0xE3, w => { w.Byte(1); w.BVarChar(database); w.BVarChar("master"); });
            Token(0xE3, w => { w.Byte(7); w.Byte(5); w.Bytes(Collation); w.Byte(0); });
            Token(0xAD, w =>
            {
                w.Byte(1);
                w.Bytes(new byte[] { 0x74, 0x00, 0x00, 0x04 });
                w.BVarChar("Microsoft SQL Server");
                // The reported server version is a fixed value here, whereas SQL Server reports
                // its own version.
                w.Bytes(new byte[] { 16, 0, 0, 0 });
            });
            Done(0xFD, 0, 0, 0);
        }

        public void Done(int token, int status, int curCmd, long count)
        {
            Byte(token);
            UShort(status);
            UShort(curCmd);
            Long(count);
        }

        public void Error(int number, string message)
        {
            Token(0xAA, w =>
            {
                w.Int(number);
                w.Byte(1);
                w.Byte(16);
                w.UsVarChar(message);
                w.BVarChar("SqlServerStandIn");
                w.BVarChar("");
                w.Int(1);
            });
        }

        public void ColumnMetadata(IList<string> names)
        {
            Byte(0x81);
            UShort(names.Count);
            foreach (string name in names)
            {
                // Every column is described as the same Unicode variable-length text type, with
                // one fixed collation and an 8000-byte limit, whatever the data; SQL Server
                // describes each column by its actual type.
                Int(0);
                UShort(0x0009);
                Byte(0xE7);
                UShort(8000);
                Bytes(Collation);
                BVarChar(name);
            }
        }

        public void Row(IList<string> values)
        {
            Byte(0xD1);
            foreach (string value in values)
            {
                if (value == null)
                {
                    UShort(0xFFFF);
                    continue;
                }
                byte[] data = Encoding.Unicode.GetBytes(value.Length > 4000 ? value.Substring(0, 4000) : value);
                UShort(data.Length);
                Bytes(data);
            }
        }

        public void ReturnStatus(int value)
        {
            Byte(0x79);
            Int(value);
        }

        public void ReturnGuid(int ordinal, string name, Guid? value)
        {
            Byte(0xAC);
            UShort(ordinal);
            BVarChar(name);
            Byte(0x01);
            Int(0);
            UShort(0x0001);
            Byte(0x24);
            Byte(16);
            if (value.HasValue)
            {
                Byte(16);
                Bytes(value.Value.ToByteArray());
            }
            else
            {
                Byte(0);
            }
        }

        // Sends the reply as type 0x04 packets of at most packetSize bytes.
        public void Send(Stream stream, int packetSize)
        {
            byte[] data = ToArray();
            int offset = 0;
            byte packetId = 1;
            do
            {
                int chunk = Math.Min(packetSize - 8, data.Length - offset);
                bool last = offset + chunk == data.Length;
                int length = chunk + 8;
                byte[] header = { 0x04, (byte)(last ? 0x01 : 0x00), (byte)(length >> 8), (byte)length, 0x00, 0x34, packetId++, 0x00 };
                stream.Write(header, 0, 8);
                stream.Write(data, offset, chunk);
                offset += chunk;
            }
            while (offset < data.Length);
            stream.Flush();
        }
    }
}
