using System.Collections.ObjectModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using CleanupDb.FactoryModelVersion2;
using CleanupDb.FactoryModelVersion3;
using Xunit;
using FactoryModelV2 = CleanupDb.FactoryModelVersion2.FactoryModel;
using FactoryModelV3 = CleanupDb.FactoryModelVersion3.FactoryModel;

namespace CleanupDb.Tests
{
    public class CleanupDbTests
    {
        /// <summary>
        /// Lines of transitions.log have the form machine, tab, service, tab, "old -&gt; new".
        /// </summary>
        private const string Stopped = "PRODSRV01\tCollector.Line1\tRunning -> Stopped";
        private const string Restarted = "PRODSRV01\tCollector.Line1\tStopped -> Running";

        /// <summary>
        /// The path is relative, so the test process's working directory must hold SqlScripts;
        /// batches are compared with this whole text.
        /// </summary>
        private static string Script => File.ReadAllText(Path.Combine("SqlScripts", "ProcEXEC.sql"));

        /// <summary>
        /// The entries with the first line of each message: Mono's SqlClient repeats a server
        /// message on a second line.
        /// </summary>
        private static (EventLogEntryType, string)[] FirstLines(CleanupDbRun run) =>
            run.Entries().Select(e => (e.Type, e.Message.Split('\n')[0])).ToArray();

        /// <summary>A run whose Line1 has its SQL Server and a running collector.</summary>
        private static CleanupDbRun LineWithServers()
        {
            var run = new CleanupDbRun();
            // The database, user and password must match Line1's entry in FactoryData.xml;
            // FailedLoginIsLogged... relies on that password appearing there verbatim.
            run.StartSqlServer("Line1_Results", "cleanup", "Cleanup#2026");
            // Without this state file, stopping the collector fails, as
            // CollectorMissingOnItsServer... shows.
            run.SetService("PRODSRV01", "Collector.Line1", "Running");
            return run;
        }

        [Fact]
        public void CleanupStopsCollectorRunsScriptAndRestartsCollector()
        {
            using (var run = LineWithServers())
            {
                Assert.Equal(0, run.Run("Line1"));

                // Exactly one batch, on Line1_Results, whose text is the unchanged script.
                Assert.Equal(new[] { ("Line1_Results", Script) }, run.Batches());
                // 0 makes DeleteData take the units to delete from the saved deletion settings.
                Assert.Contains("EXEC dbo.DeleteData @del = 0;", Script);
                // The collector must be stopped before the script and started again after it.
                Assert.Equal(new[] { Stopped, Restarted }, run.Transitions());
                Assert.Equal(new[]
                {
                    (EventLogEntryType.Information, "Line1; Message: CleanupDb: deleting expired results"),
                    (EventLogEntryType.Information, "Line1; Message: CleanupDb: deletion finished")
                }, FirstLines(run));
            }
        }

        [Fact]
        public void DeleteOnlyRunsScriptWithoutTouchingCollector()
        {
            using (var run = LineWithServers())
            {
                // The exit code is not checked here; only the batch and the absence of transitions
                // are.
                run.Run("Line1", "DeleteOnly");

                Assert.Equal(new[] { ("Line1_Results", Script) }, run.Batches());
                Assert.Empty(run.Transitions());
            }
        }

        [Fact]
        public void FailedLoginIsLoggedAndCollectorRestartedAllTheSame()
        {
            using (var run = LineWithServers())
            {
                run.Replace("FactoryData.xml", "Password=\"Cleanup#2026\"", "Password=\"Wrong#2026\"");
                Assert.Equal(1, run.Run("Line1"));

                Assert.Empty(run.Batches());
                // The collector is still restarted even though the script did not run.
                Assert.Equal(new[] { Stopped, Restarted }, run.Transitions());
                Assert.Equal(new[] { (EventLogEntryType.Error, "Line1; Message: Login failed for user 'cleanup'.") }, FirstLines(run));
            }
        }

        [Fact]
        public void CollectorMissingOnItsServerIsLoggedAndScriptNotRun()
        {
            // No SetService call, so PRODSRV01 has no state file for Collector.Line1.
            using (var run = new CleanupDbRun())
            {
                run.StartSqlServer("Line1_Results", "cleanup", "Cleanup#2026");
                Assert.Equal(1, run.Run("Line1"));

                Assert.Empty(run.Batches());
                var entry = Assert.Single(run.Entries());
                Assert.Equal(EventLogEntryType.Error, entry.Type);
                Assert.StartsWith("Line1; Message: Collector.Line1 could not be stopped on PRODSRV01 because: ", entry.Message);
            }
        }

        [Fact]
        public void MissingLineArgumentIsReported()
        {
            using (var run = new CleanupDbRun())
            {
                // No arguments at all, so no line name.
                run.Run();

                var entry = Assert.Single(run.Entries());
                Assert.Equal(EventLogEntryType.Error, entry.Type);
                Assert.StartsWith("Input argument missing: Please specify the line.", entry.Message);
            }
        }

        [Fact]
        public void FactoryDataPathThatDoesNotExistIsReported()
        {
            using (var run = new CleanupDbRun())
            {
                // Rewrites the FactoryData value in CleanupDb.exe.config with a relative path that
                // does not exist in the run folder.
                run.SetAppSetting("FactoryData", "Missing/FactoryData.xml");
                run.Run("Line1");

                // Compares whole messages, not only their first lines, and expects exactly one
                // entry.
                Assert.Equal(new[] { (EventLogEntryType.Error, "The file path to the FactoryData.xml defined in the CleanupDb.exe.config does not exist. Please check: Missing/FactoryData.xml") }, run.Entries());
            }
        }

        [Fact]
        public void LineThatFactoryDataDoesNotHoldIsReported()
        {
            using (var run = new CleanupDbRun())
            {
                // FactoryData.xml defines no line called Line9.
                run.Run("Line9");

                Assert.Equal(new[] { (EventLogEntryType.Error, "The FactoryData.xml does not contain a line with name Line9") }, run.Entries());
            }
        }

        [Fact]
        public void LineWithoutCollectorIsWarnedAndScriptStillRun()
        {
            using (var run = new CleanupDbRun())
            {
                run.UseFactoryData("FactoryDataNoCollector.xml");
                run.StartSqlServer("Line1_Results", "cleanup", "Cleanup#2026");
                run.Run("Line1");

                // Only the first entry is checked; the run may log more after it.
                Assert.Equal((EventLogEntryType.Warning, "The collector service is not properly defined for line Line1"), run.Entries()[0]);
                Assert.Equal(new[] { ("Line1_Results", Script) }, run.Batches());
            }
        }

        [Fact]
        public void FactoryDataInVersion2IsRead()
        {
            using (var run = new CleanupDbRun())
            {
                run.UseFactoryData("FactoryDataV2.xml");
                run.StartSqlServer("Line1_Results", "cleanup", "Cleanup#2026");
                // The version 2 data places the collector on OLDSRV01, not PRODSRV01.
                run.SetService("OLDSRV01", "Collector.Line1", "Running");
                run.Run("Line1");

                Assert.Equal(new[] { ("Line1_Results", Script) }, run.Batches());
                Assert.Equal(new[] { "OLDSRV01\tCollector.Line1\tRunning -> Stopped", "OLDSRV01\tCollector.Line1\tStopped -> Running" }, run.Transitions());
            }
        }

        [Fact]
        public void StopPendingCollectorIsStartedOnceStopped()
        {
            using (var run = LineWithServers())
            {
                // Overrides the Running state that LineWithServers set.
                run.SetService("PRODSRV01", "Collector.Line1", "StopPending");
                run.Run("Line1");

                // The first transition starts from StopPending, which is then followed by the
                // usual restart.
                Assert.Equal(new[] { "PRODSRV01\tCollector.Line1\tStopPending -> Stopped", Restarted }, run.Transitions());
            }
        }

        [Fact]
        public void SqlPathWithoutSeparatorIsReadAndMissingScriptIsReported()
        {
            using (var run = LineWithServers())
            {
                // A folder name with no trailing separator must still lead to
                // SqlScripts/ProcEXEC.sql.
                run.SetAppSetting("SqlPath", "SqlScripts");
                run.Run("Line1");
                Assert.Equal(new[] { ("Line1_Results", Script) }, run.Batches());

                // Same folder, second run: the event log keeps the first run's entries, so only
                // the last one is checked.
                File.Delete(Path.Combine(run.Folder, "SqlScripts", "ProcEXEC.sql"));
                Assert.Equal(1, run.Run("Line1"));
                Assert.Equal(EventLogEntryType.Error, run.Entries().Last().Type);
            }
        }

        [Fact]
        public void LocalServerIsRenamedWhileALineHasNoResultDatabase()
        {
            using (var run = LineWithServers())
            {
                // Marks PRODSRV02 as the local server.
                run.Replace("FactoryData.xml", "<Server Name=\"PRODSRV02\" />", "<Server Name=\"PRODSRV02\" IsLocal=\"true\" />");
                // Removes the Line2_Results Database tag, so one line has no result database;
                // Line1 must still run its script.
                run.Replace("FactoryData.xml", "<Database Name=\"Line2_Results\"[^>]*>", "");
                run.Run("Line1");

                Assert.Equal(new[] { ("Line1_Results", Script) }, run.Batches());
            }
        }

        [Fact]
        public void FailedSaveLeavesTheFileAsItWas()
        {
            var path = Path.GetTempFileName();
            File.WriteAllText(path, "<FactoryModel />");
            // The database here is default-constructed. SaveToXML must not throw, or the test
            // would fail before the assert.
            new FactoryModelV3(path) { Databases = new ObservableCollection<FISqlDbV3> { new FISqlDbV3() } }.SaveToXML();

            Assert.Equal("<FactoryModel />", File.ReadAllText(path));
            File.Delete(path);
        }

        [Fact]
        public void LineWithoutResultDatabaseIsReported()
        {
            var v2 = new FactoryModelV2("F", null, new ObservableCollection<FILine> { new FILine("Line1", new FIArchive(), new FICollector(), null, new FITasks()), new FILine("Line2") });
            // Line2's result database has no location, while Line1 was built with a null fourth
            // argument.
            v2.Lines[1].ResultDb.SqlServer.Location = null;
            Assert.Equal("The line's database is not defined.", v2.CheckCompliance("Line1"));
            // With no database, the connection string is empty rather than null.
            Assert.Equal("", v2.GetDbConnectionString("Line1"));
            Assert.Empty(v2.GetSqlServer());
            // No assertion: the call only has to complete without throwing.
            v2.GetServer();

            // In version 3 the missing database is a null ResultDb, not a null location.
            var v3 = new FactoryModelV3("F", null, new ObservableCollection<FILineV3> { new FILineV3("Line1") { ResultDb = null } });
            Assert.Equal("The line's database is not defined.", v3.CheckCompliance("Line1"));
            Assert.Equal("", v3.GetDbConnectionString("Line1"));
            Assert.Empty(v3.GetSqlServer());
        }

        [Fact]
        public void TaskIsAddedToLineWhoseNameIsPartOfAnother()
        {
            // "Line1" is a prefix of "Line10", so the task must go only to the line whose name
            // matches exactly.
            var v2 = new FactoryModelV2("F", null, new ObservableCollection<FILine> { new FILine("Line1"), new FILine("Line10") });
            v2.AddScheduledTask("Line1", "CleanupDb Line1", TaskType.CleanupDb, new FIServer("PRODSRV01"));
            // Lines[0] is Line1, which must hold exactly one task.
            Assert.Single(v2.Lines[0].Tasks.Tasks);

            var v3 = new FactoryModelV3("F", null, new ObservableCollection<FILineV3> { new FILineV3("Line1"), new FILineV3("Line10") });
            v3.AddScheduledTask("Line1", "CleanupDb Line1", TaskType.CleanupDb, new FIServerV3("PRODSRV01"));
            Assert.Single(v3.Lines[0].Tasks.Tasks);
        }

        [Fact]
        public void ParamDbKeepsItsInstancePath()
        {
            var db = new FISqlDbV3(QuavoriaDbType.ParamDb);
            db.UpdateInstancePath();
            // For a ParamDb, UpdateInstancePath keeps "ParamDb" as the instance path.
            Assert.Equal("ParamDb", db.InstancePath);
        }
    }
}
