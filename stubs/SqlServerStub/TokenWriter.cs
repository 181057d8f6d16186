// Part of the SQL Server stand-in (see Program.cs): builds the server-to-client token stream of a
// tabular-result message, for just the tokens the stand-in sends: LOGINACK, ENVCHANGE, INFO,
// ERROR and DONE, in their TDS 7.2+ layout (MS-TDS 2.2.7). Integers are little-endian unless noted.

using System.IO;
using System.Text;

namespace SqlServerStub
{
    internal sealed class TokenWriter
    {
        // DONE status bits (MS-TDS 2.2.7.6).
        public const ushort DoneErrorStatus = 0x0002;

        private readonly MemoryStream buffer = new MemoryStream();

        public byte[] ToArray() => buffer.ToArray();

        /// <summary>LOGINACK (0xAD): interface T-SQL, TDS version (sent big-endian), program name and version.</summary>
        public TokenWriter LoginAck(uint tdsVersion, string programName, byte major, byte minor, ushort build)
        {
            var body = new MemoryStream();
            body.WriteByte(1); // SQL_TSQL
            body.WriteByte((byte)(tdsVersion >> 24));
            body.WriteByte((byte)(tdsVersion >> 16));
            body.WriteByte((byte)(tdsVersion >> 8));
            body.WriteByte((byte)tdsVersion);
            WriteBVarChar(body, programName);
            body.WriteByte(major);
            body.WriteByte(minor);
            body.WriteByte((byte)(build >> 8));
            body.WriteByte((byte)build);
            return Token(0xAD, body);
        }

        /// <summary>ENVCHANGE (0xE3) of a type whose values are B_VARCHAR (1 database, 2 language, 4 packet size, ...).</summary>
        public TokenWriter EnvChangeString(byte type, string newValue, string oldValue)
        {
            var body = new MemoryStream();
            body.WriteByte(type);
            WriteBVarChar(body, newValue);
            WriteBVarChar(body, oldValue);
            return Token(0xE3, body);
        }

        /// <summary>INFO (0xAB): a message of class 0-10, such as the text of a PRINT.</summary>
        public TokenWriter Info(int number, byte state, byte severity, string message, string server, int line = 0)
            => Message(0xAB, number, state, severity, message, server, line);

        /// <summary>ERROR (0xAA).</summary>
        public TokenWriter Error(int number, byte state, byte severity, string message, string server, int line = 0)
            => Message(0xAA, number, state, severity, message, server, line);

        /// <summary>DONE (0xFD) with no current command and no row count.</summary>
        public TokenWriter Done(ushort status)
        {
            buffer.WriteByte(0xFD);
            WriteUInt16(buffer, status);
            WriteUInt16(buffer, 0);          // CurCmd
            for (var i = 0; i < 8; i++)      // DoneRowCount, ULONGLONG from TDS 7.2 on
                buffer.WriteByte(0);
            return this;
        }

        private TokenWriter Message(byte tokenType, int number, byte state, byte severity, string message, string server, int line)
        {
            var body = new MemoryStream();
            WriteInt32(body, number);
            body.WriteByte(state);
            body.WriteByte(severity);
            WriteUsVarChar(body, message);
            WriteBVarChar(body, server);
            WriteBVarChar(body, "");         // ProcName
            WriteInt32(body, line);          // LineNumber, LONG from TDS 7.2 on
            return Token(tokenType, body);
        }

        /// <summary>Token type, USHORT length of the body, body.</summary>
        private TokenWriter Token(byte tokenType, MemoryStream body)
        {
            buffer.WriteByte(tokenType);
            WriteUInt16(buffer, checked((ushort)body.Length));
            body.WriteTo(buffer);
            return this;
        }

        private static void WriteBVarChar(Stream s, string value)
        {
            if (value.Length > 255)
                value = value.Substring(0, 255);
            s.WriteByte((byte)value.Length);
            var bytes = Encoding.Unicode.GetBytes(value);
            s.Write(bytes, 0, bytes.Length);
        }

        private static void WriteUsVarChar(Stream s, string value)
        {
            if (value.Length > 4000)
                value = value.Substring(0, 4000);
            WriteUInt16(s, (ushort)value.Length);
            var bytes = Encoding.Unicode.GetBytes(value);
            s.Write(bytes, 0, bytes.Length);
        }

        private static void WriteUInt16(Stream s, ushort value)
        {
            s.WriteByte((byte)value);
            s.WriteByte((byte)(value >> 8));
        }

        private static void WriteInt32(Stream s, int value)
        {
            s.WriteByte((byte)value);
            s.WriteByte((byte)(value >> 8));
            s.WriteByte((byte)(value >> 16));
            s.WriteByte((byte)(value >> 24));
        }
    }
}
