// Stand-in for SQL Server, for local runs only. It is not a SQL engine: it listens on a loopback
// TCP port, speaks just enough TDS (pre-login without encryption, LOGIN7, SQL batch) for a
// SqlClient to log in to the one database it serves and send batches, records every batch it
// receives as a file, and answers each PRINT '<literal>' in a batch with an informational
// message. Nothing else in a batch is interpreted.
//
// Usage: mono SqlServerStub.exe <port> <database> <user> <password> <recordDir>
//   port       loopback port to listen on (0 picks a free one; the chosen port is printed)
//   database   the only database a login may open (error 4060 for any other)
//   user       the only SQL login accepted, with ...
//   password   ... this password (error 18456 otherwise)
//   recordDir  folder that receives one file per batch (created if missing)
// Prints one line "SqlServerStub listening on 127.0.0.1:<port>" when ready and runs until killed.

using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace SqlServerStub
{
    /// <summary>What the stand-in serves, fixed on the command line.</summary>
    internal sealed class ServerSettings
    {
        public string Database;
        public string User;
        public string Password;
        public BatchRecorder Recorder;
    }

    internal static class Program
    {
        private static int Main(string[] args)
        {
            if (args.Length != 5 || !int.TryParse(args[0], out var port) || port < 0 || port > 65535)
            {
                Console.Error.WriteLine("usage: SqlServerStub.exe <port> <database> <user> <password> <recordDir>");
                return 2;
            }

            var settings = new ServerSettings
            {
                Database = args[1],
                User = args[2],
                Password = args[3],
                Recorder = new BatchRecorder(args[4]),
            };

            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Server.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
            listener.Start();

            var actualPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            Console.Out.WriteLine("SqlServerStub listening on 127.0.0.1:" + actualPort);
            Console.Out.Flush();

            var connectionNumber = 0;
            while (true)
            {
                var client = listener.AcceptTcpClient();
                var session = new TdsSession(client, settings, Interlocked.Increment(ref connectionNumber));
                var thread = new Thread(session.Run) { IsBackground = true, Name = "tds-" + connectionNumber };
                thread.Start();
            }
        }
    }

    /// <summary>
    /// Writes each received batch to its own file, batch-0001.txt, batch-0002.txt, ... in the
    /// record folder (numbering continues after files already there). A file holds the header
    /// lines "Database: ..." and "Connection: ...", an empty line, then the batch text verbatim.
    /// Files are written under a temporary name and renamed, so a reader never sees half a file.
    /// </summary>
    internal sealed class BatchRecorder
    {
        private readonly string directory;
        private readonly object gate = new object();
        private int lastNumber;

        public BatchRecorder(string directory)
        {
            this.directory = Path.GetFullPath(directory);
            Directory.CreateDirectory(this.directory);
            foreach (var file in Directory.GetFiles(this.directory, "batch-*.txt"))
            {
                var name = Path.GetFileNameWithoutExtension(file).Substring("batch-".Length);
                if (int.TryParse(name, out var number) && number > lastNumber)
                    lastNumber = number;
            }
        }

        public string Record(string database, int connection, string text)
        {
            var content = "Database: " + database + "\n" +
                          "Connection: " + connection + "\n" +
                          "\n" +
                          text;
            lock (gate)
            {
                lastNumber++;
                var name = "batch-" + lastNumber.ToString("D4");
                var temporary = Path.Combine(directory, "." + name + ".tmp");
                var final = Path.Combine(directory, name + ".txt");
                File.WriteAllText(temporary, content, new UTF8Encoding(false));
                File.Move(temporary, final);
                return final;
            }
        }
    }
}
