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
    /// Mono's local event log kept in that folder.
    /// </summary>
    public class CleanupDbRun
    {
        public string Folder { get; }
        public string EventLogFolder => Path.Combine(Folder, "events");

        public CleanupDbRun()
        {
            Folder = Path.Combine(Path.GetTempPath(), "cleanupdb-" + Guid.NewGuid().ToString("N"));
            var output = AppDomain.CurrentDomain.BaseDirectory;
            Directory.CreateDirectory(Path.Combine(Folder, "SqlScripts"));
            foreach (var name in new[] { "CleanupDb.exe", "CleanupDb.exe.config", "FactoryData.xml", Path.Combine("SqlScripts", "ProcEXEC.sql") })
                File.Copy(Path.Combine(output, name), Path.Combine(Folder, name));
        }

        public void UseFactoryData(string dataFile) =>
            File.Copy(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", dataFile), Path.Combine(Folder, "FactoryData.xml"), true);

        public void SetAppSetting(string key, string value)
        {
            var config = Path.Combine(Folder, "CleanupDb.exe.config");
            var text = Regex.Replace(File.ReadAllText(config), "key=\"" + key + "\" value=\"[^\"]*\"", "key=\"" + key + "\" value=\"" + value + "\"");
            File.WriteAllText(config, text);
        }

        public int Run(params string[] args)
        {
            var onWindows = Environment.OSVersion.Platform == PlatformID.Win32NT;
            var exe = Path.Combine(Folder, "CleanupDb.exe");
            var start = new ProcessStartInfo(onWindows ? exe : "mono", string.Join(" ", (onWindows ? args : new[] { exe }.Concat(args)).Select(a => "\"" + a + "\"")))
            {
                WorkingDirectory = Folder,
                UseShellExecute = false
            };
            start.EnvironmentVariables["MONO_EVENTLOG_TYPE"] = "local:" + EventLogFolder;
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

        /// <summary>
        /// The entries CleanupDb wrote, oldest first: the entry type and the message of each file
        /// that Mono's local event log keeps.
        /// </summary>
        public List<(EventLogEntryType Type, string Message)> Entries()
        {
            var folder = Path.Combine(EventLogFolder, "Quavoria");
            if (!Directory.Exists(folder)) return new List<(EventLogEntryType, string)>();
            return Directory.GetFiles(folder, "*.log")
                .OrderBy(f => int.Parse(Path.GetFileNameWithoutExtension(f)))
                .Select(f => File.ReadAllLines(f))
                .Select(lines => (
                    (EventLogEntryType)int.Parse(lines.First(l => l.StartsWith("EntryType: ")).Substring(11)),
                    string.Join("\n", lines.SkipWhile(l => !l.StartsWith("ReplacementStrings: ")).Skip(1)).TrimEnd('\0')))
                .ToList();
        }
    }
}
