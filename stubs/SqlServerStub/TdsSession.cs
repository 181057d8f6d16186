// Part of the SQL Server stand-in (see Program.cs): one client connection, handled on its own
// thread. It reads TDS messages (8-byte packet headers, messages possibly spread over several
// packets), answers PRELOGIN with "encryption not supported", checks the LOGIN7 credentials and
// database, then records each SQL batch and answers it with one INFO token per PRINT literal and
// a DONE token. Written from the MS-TDS specification.

using System;
using System.IO;
using System.Net.Sockets;
using System.Text;

namespace SqlServerStub
{
    internal sealed class TdsSession
    {
        // Packet types (MS-TDS 2.2.3.1.1).
        private const byte SqlBatchPacket = 0x01;
        private const byte TabularResultPacket = 0x04;
        private const byte Login7Packet = 0x10;
        private const byte PreLoginPacket = 0x12;

        // Packet status bits (MS-TDS 2.2.3.1.2).
        private const byte EndOfMessage = 0x01;

        private const int HeaderLength = 8;
        private const int PreLoginPacketSize = 4096;

        // Highest TDS version offered back: 7.4.
        private const uint HighestTdsVersion = 0x74000004;

        private readonly TcpClient client;
        private readonly NetworkStream stream;
        private readonly ServerSettings settings;
        private readonly int connection;

        private int packetSize = PreLoginPacketSize;
        private byte nextPacketId = 1;
        private bool loggedIn;
        private string database;

        public TdsSession(TcpClient client, ServerSettings settings, int connection)
        {
            this.client = client;
            this.stream = client.GetStream();
            this.settings = settings;
            this.connection = connection;
        }

        private ushort Spid => (ushort)(50 + connection);

        public void Run()
        {
            try
            {
                while (true)
                {
                    var message = ReadMessage(out var type);
                    if (message == null)
                        return;

                    switch (type)
                    {
                        case PreLoginPacket:
                            if (loggedIn) return;
                            SendMessage(BuildPreLoginResponse(message));
                            break;
                        case Login7Packet:
                            if (loggedIn) return;
                            if (!HandleLogin(message))
                                return; // a failed login ends the connection, as the server does
                            break;
                        case SqlBatchPacket when loggedIn:
                            HandleBatch(message);
                            break;
                        default:
                            if (!loggedIn) return;
                            var tokens = new TokenWriter();
                            tokens.Error(50000, 1, 16, "SqlServerStub: TDS request type 0x" + type.ToString("X2") +
                                                     " is not supported; only SQL batches are.", ServerName);
                            tokens.Done(TokenWriter.DoneErrorStatus);
                            SendMessage(tokens.ToArray());
                            break;
                    }
                }
            }
            catch (IOException)
            {
                // The client went away.
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("SqlServerStub: connection " + connection + ": " + ex);
            }
            finally
            {
                client.Close();
            }
        }

        private static string ServerName => Environment.MachineName;

        // ---- Framing ---------------------------------------------------------------------------

        /// <summary>Reads packets up to the end-of-message one; null when the client closed.</summary>
        private byte[] ReadMessage(out byte type)
        {
            type = 0;
            var body = new MemoryStream();
            var header = new byte[HeaderLength];
            while (true)
            {
                if (!ReadExactly(header, HeaderLength, allowEndOfStream: body.Length == 0))
                    return null;

                type = header[0];
                var status = header[1];
                var length = (header[2] << 8) | header[3];
                if (length < HeaderLength)
                    throw new InvalidDataException("TDS packet length " + length + " is shorter than its header.");

                var data = new byte[length - HeaderLength];
                ReadExactly(data, data.Length, allowEndOfStream: false);
                body.Write(data, 0, data.Length);

                if ((status & EndOfMessage) != 0)
                    return body.ToArray();
            }
        }

        private bool ReadExactly(byte[] buffer, int count, bool allowEndOfStream)
        {
            var read = 0;
            while (read < count)
            {
                var n = stream.Read(buffer, read, count - read);
                if (n == 0)
                {
                    if (read == 0 && allowEndOfStream)
                        return false;
                    throw new EndOfStreamException("The client closed the connection inside a TDS packet.");
                }
                read += n;
            }
            return true;
        }

        /// <summary>Sends a tabular-result message, split into packets of the current packet size.</summary>
        private void SendMessage(byte[] payload)
        {
            var chunk = packetSize - HeaderLength;
            var offset = 0;
            do
            {
                var count = Math.Min(chunk, payload.Length - offset);
                var last = offset + count >= payload.Length;
                var packet = new byte[HeaderLength + count];
                packet[0] = TabularResultPacket;
                packet[1] = last ? EndOfMessage : (byte)0;
                packet[2] = (byte)(packet.Length >> 8);
                packet[3] = (byte)packet.Length;
                packet[4] = (byte)(Spid >> 8);
                packet[5] = (byte)Spid;
                packet[6] = nextPacketId++;
                packet[7] = 0;
                Buffer.BlockCopy(payload, offset, packet, HeaderLength, count);
                stream.Write(packet, 0, packet.Length);
                offset += count;
            } while (offset < payload.Length);
            stream.Flush();
        }

        // ---- PRELOGIN (MS-TDS 2.2.6.5) -----------------------------------------------------------

        private static byte[] BuildPreLoginResponse(byte[] request)
        {
            // The request's options are not needed: whatever the client asks for, the answer is
            // "encryption not supported", no instance check, no MARS.
            var options = new[]
            {
                // token, value
                Tuple.Create((byte)0x00, new byte[] { 15, 0, 0x07, 0xD0, 0, 0 }), // VERSION 15.0.2000, sub-build 0
                Tuple.Create((byte)0x01, new byte[] { 0x02 }),                     // ENCRYPTION: ENCRYPT_NOT_SUP
                Tuple.Create((byte)0x02, new byte[] { 0x00 }),                     // INSTOPT: instance matches
                Tuple.Create((byte)0x03, new byte[0]),                             // THREADID: empty from a server
                Tuple.Create((byte)0x04, new byte[] { 0x00 }),                     // MARS: off
            };

            var result = new MemoryStream();
            var dataOffset = options.Length * 5 + 1; // 5 bytes per option header, then the terminator
            foreach (var option in options)
            {
                result.WriteByte(option.Item1);
                result.WriteByte((byte)(dataOffset >> 8));
                result.WriteByte((byte)dataOffset);
                result.WriteByte((byte)(option.Item2.Length >> 8));
                result.WriteByte((byte)option.Item2.Length);
                dataOffset += option.Item2.Length;
            }
            result.WriteByte(0xFF);
            foreach (var option in options)
                result.Write(option.Item2, 0, option.Item2.Length);
            return result.ToArray();
        }

        // ---- LOGIN7 (MS-TDS 2.2.6.4) -------------------------------------------------------------

        private bool HandleLogin(byte[] login)
        {
            if (login.Length < 94)
                throw new InvalidDataException("LOGIN7 message is too short.");

            var clientVersion = BitConverter.ToUInt32(login, 4);
            var requestedPacketSize = (int)BitConverter.ToUInt32(login, 8);
            var integratedSecurity = (login[25] & 0x80) != 0; // OptionFlags2.fIntSecurity

            var user = ReadLoginString(login, 40);
            var password = DecodePassword(login, 44);
            var requestedDatabase = ReadLoginString(login, 68);

            var tokens = new TokenWriter();

            // Credentials first, then the database, in the order the server checks them. The state
            // sent to the client is always 1; the real reason is only in the server's own log.
            if (integratedSecurity ||
                !string.Equals(user, settings.User, StringComparison.OrdinalIgnoreCase) ||
                password != settings.Password)
            {
                tokens.Error(18456, 1, 14, "Login failed for user '" + user + "'.", ServerName);
                tokens.Done(TokenWriter.DoneErrorStatus);
                SendMessage(tokens.ToArray());
                return false;
            }

            var databaseName = requestedDatabase.Length == 0 ? settings.Database : requestedDatabase;
            if (!string.Equals(databaseName, settings.Database, StringComparison.OrdinalIgnoreCase))
            {
                tokens.Error(4060, 1, 11, "Cannot open database \"" + databaseName + "\" requested by the login. The login failed.", ServerName);
                tokens.Error(18456, 1, 14, "Login failed for user '" + user + "'.", ServerName);
                tokens.Done(TokenWriter.DoneErrorStatus);
                SendMessage(tokens.ToArray());
                return false;
            }

            database = settings.Database;
            var newPacketSize = Math.Max(512, Math.Min(32767, requestedPacketSize == 0 ? PreLoginPacketSize : requestedPacketSize));

            tokens.EnvChangeString(1, database, "master");                                      // database
            tokens.EnvChangeString(4, newPacketSize.ToString(), PreLoginPacketSize.ToString()); // packet size
            tokens.LoginAck(Math.Min(clientVersion, HighestTdsVersion), "SqlServerStub", 15, 0, 2000);
            tokens.Done(0);
            SendMessage(tokens.ToArray());

            packetSize = newPacketSize;
            loggedIn = true;
            return true;
        }

        /// <summary>Reads the UTF-16 string that the offset/length pair at <paramref name="at"/> points to.</summary>
        private static string ReadLoginString(byte[] login, int at)
        {
            int offset = BitConverter.ToUInt16(login, at);
            int chars = BitConverter.ToUInt16(login, at + 2);
            if (chars == 0)
                return "";
            if (offset + chars * 2 > login.Length)
                throw new InvalidDataException("LOGIN7 field at " + at + " points outside the message.");
            return Encoding.Unicode.GetString(login, offset, chars * 2);
        }

        /// <summary>
        /// The client obfuscates each password byte by swapping its nibbles and XORing it with
        /// 0xA5; undo both to get the UTF-16 password back.
        /// </summary>
        private static string DecodePassword(byte[] login, int at)
        {
            int offset = BitConverter.ToUInt16(login, at);
            int chars = BitConverter.ToUInt16(login, at + 2);
            if (offset + chars * 2 > login.Length)
                throw new InvalidDataException("LOGIN7 password points outside the message.");
            var bytes = new byte[chars * 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                var b = login[offset + i] ^ 0xA5;
                bytes[i] = (byte)(((b & 0x0F) << 4) | (b >> 4));
            }
            return Encoding.Unicode.GetString(bytes);
        }

        // ---- SQL batch (MS-TDS 2.2.6.7) ----------------------------------------------------------

        private void HandleBatch(byte[] batch)
        {
            // From TDS 7.2 on the text is preceded by ALL_HEADERS, whose first DWORD is its own
            // total length, including that DWORD.
            var textOffset = 0;
            if (batch.Length >= 4)
            {
                var headersLength = BitConverter.ToUInt32(batch, 0);
                if (headersLength >= 4 && headersLength <= batch.Length)
                    textOffset = (int)headersLength;
            }
            var text = Encoding.Unicode.GetString(batch, textOffset, batch.Length - textOffset);

            settings.Recorder.Record(database, connection, text);

            var tokens = new TokenWriter();
            foreach (var print in PrintStatements.Find(text))
                tokens.Info(0, 1, 0, print.Message, ServerName, print.Line);
            tokens.Done(0);
            SendMessage(tokens.ToArray());
        }
    }
}
