using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace CleanupDb.Tests
{
    /// <summary>
    /// One run of CleanupDb.exe as a user starts it: its own output folder (program, configuration,
    /// FactoryData.xml, SqlScripts) copied to a fresh folder, started there as its own process, with
    /// Mono's local event log kept in that folder. Off Windows the lines' SQL Server and service
    /// manager are the stand-ins of stubs/, with their records in that folder too.
    /// </summary>
    public class CleanupDbRun : IDisposable
    {
        private static readonly bool OnWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
        private static readonly string Output = AppDomain.CurrentDomain.BaseDirectory;
        private Process sqlServer;

        public string Folder { get; }
        public string EventLogFolder => Path.Combine(Folder, "events");
        public string ServiceFolder => Path.Combine(Folder, "services");
        public string BatchFolder => Path.Combine(Folder, "batches");

        public CleanupDbRun()
        {
            Folder = Path.Combine(Path.GetTempPath(), "cleanupdb-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Path.Combine(Folder, "SqlScripts"));
            foreach (var name in new[] { "CleanupDb.exe", "CleanupDb.exe.config", "FactoryData.xml", Path.Combine("SqlScripts", "ProcEXEC.sql"), "ServiceProcessStub.dll" })
                if (File.Exists(Path.Combine(Output, name)))
                    File.Copy(Path.Combine(Output, name), Path.Combine(Folder, name));
        }

        public void UseFactoryData(string dataFile) =>
            File.Copy(Path.Combine(Output, "Data", dataFile), Path.Combine(Folder, "FactoryData.xml"), true);

        public void SetAppSetting(string key, string value) =>
            Replace("CleanupDb.exe.config", "key=\"" + key + "\" value=\"[^\"]*\"", "key=\"" + key + "\" value=\"" + value + "\"");

        public void Replace(string file, string pattern, string replacement)
        {
            var path = Path.Combine(Folder, file);
            File.WriteAllText(path, Regex.Replace(File.ReadAllText(path), pattern, replacement));
        }

        /// <summary>
        /// Starts the SQL Server stand-in for the database and login, on a free loopback port
        /// that FactoryData.xml is then pointed at.
        /// </summary>
        public void StartSqlServer(string database, string user, string password)
        {
            var exe = Path.Combine(Output, "SqlServerStub.exe");
            var arguments = new[] { "0", database, user, password, BatchFolder };
            sqlServer = Process.Start(new ProcessStartInfo(OnWindows ? exe : "mono", Quote(OnWindows ? arguments : new[] { exe }.Concat(arguments)))
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            var port = Regex.Match(sqlServer.StandardOutput.ReadLine() ?? "", @"listening on 127\.0\.0\.1:(\d+)").Groups[1].Value;
            Replace("FactoryData.xml", @"127\.0\.0\.1,14330", "127.0.0.1," + port);
        }

        public void SetService(string machine, string service, string status)
        {
            Directory.CreateDirectory(Path.Combine(ServiceFolder, machine));
            File.WriteAllText(Path.Combine(ServiceFolder, machine, service + ".state"), status);
        }

        /// <summary>Runs CleanupDb and returns its exit code.</summary>
        public int Run(params string[] args)
        {
            var exe = Path.Combine(Folder, "CleanupDb.exe");
            var start = new ProcessStartInfo(OnWindows ? exe : "mono", Quote(OnWindows ? args : new[] { exe }.Concat(args)))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + EventLogFolder;
            start.EnvironmentVariables["SERVICE_STUB_DIR"] = ServiceFolder;
            using (var process = Process.Start(start))
            {
                if (!process.WaitForExit(60000))
                {
                    process.Kill();
                    throw new TimeoutException("CleanupDb did not finish");
                }
                return process.ExitCode;
            }
        }

        private static string Quote(IEnumerable<string> args) => string.Join(" ", args.Select(a => "\"" + a + "\""));

        /// <summary>
        /// The entries CleanupDb wrote, oldest first: the entry type and the message of each file
        /// that Mono's local event log keeps.
        /// </summary>
        public List<(EventLogEntryType Type, string Message)> Entries()
        {
            if (!Directory.Exists(EventLogFolder)) return new List<(EventLogEntryType, string)>();
            return Directory.GetFiles(EventLogFolder, "*.log", SearchOption.AllDirectories)
                .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Select(f => File.ReadAllLines(f))
                .Select(lines => (
                    (EventLogEntryType)int.Parse(lines.First(l => l.StartsWith("EntryType: ")).Substring(11)),
                    string.Join("\n", lines.SkipWhile(l => !l.StartsWith("ReplacementStrings: ")).Skip(1)).TrimEnd('\0')))
                .ToList();
        }

        /// <summary>Each batch the SQL Server stand-in received: the database and the text.</summary>
        public List<(string Database, string Text)> Batches() =>
            !Directory.Exists(BatchFolder) ? new List<(string, string)>() :
            Directory.GetFiles(BatchFolder, "batch-*.txt").OrderBy(f => f)
                .Select(f => File.ReadAllText(f).Split(new[] { "\n\n" }, 2, StringSplitOptions.None))
                .Select(parts => (parts[0].Split('\n')[0].Substring("Database: ".Length), parts[1]))
                .ToList();

        /// <summary>The service transitions the service manager stand-in recorded.</summary>
        public string[] Transitions()
        {
            var log = Path.Combine(ServiceFolder, "transitions.log");
            return File.Exists(log) ? File.ReadAllLines(log) : new string[0];
        }

        public void Dispose()
        {
            if (sqlServer != null && !sqlServer.HasExited) sqlServer.Kill();
            sqlServer?.Dispose();
        }
    }
}
