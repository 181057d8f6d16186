/*
 * Covers the model types on plain input: the factory model restored from Data/FactoryData.xml and
 * checked by CheckElements, the login password check, wildcard matching, the info log and message
 * list, and the module trees with their SQL scripts. The checks read status texts through the
 * single static UiMessage monitor, so the assembly attribute turns off parallel test runs.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DbControl.Model;
using Xunit;
using Lang = DbControl.LangResource.LangResource;

// UiMessage hands messages to one static monitor, which the tests attach in turn.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DbControl.Tests
{
    /// <summary>
    /// Restore reads the test data, passes line names down and gathers servers in that order. Check
    /// returns every status CheckElements reports.
    /// </summary>
    public class FactoryModelTests
    {
        private static FactoryModel Restore()
        {
            // The XML is read from the test output folder, not from the temp folder.
            var model = new FactoryModel(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data", "FactoryData.xml")).RestoreFromXML();
            model.PropagateLineName();
            // GetServer fills model.Server with the line's server and the result database's SQL
            // server, so both names appear in the restore test.
            model.GetServer();
            return model;
        }

        private static List<string> Check(FactoryModel model)
        {
            var shown = new List<string>();
            // The monitor is attached before CheckElements, so the list holds its messages in the
            // order they are reported.
            UiMessage.AttachMessageMonitor((status, log, type) => shown.Add(status));
            model.CheckElements();
            return shown;
        }

        [Fact]
        public void RestoreReadsLinesAndTheirServers()
        {
            var model = Restore();

            var line = Assert.Single(model.Lines);
            Assert.Equal("Line1", line.Name);
            Assert.Equal("Collector.Line1", line.Collector.Name);
            Assert.Equal("127.0.0.1,14330", line.ResultDb.SqlServer.DataSource);
            Assert.Equal(new[] { "OLDSRV01", "127.0.0.1,14330" }, model.Server.Select(s => s.Name));
        }

        [Fact]
        public void CompleteModelIsReportedCompliant()
        {
            Assert.Equal(new[] { Lang.FacModeMsgCompliant }, Check(Restore()));
        }

        [Fact]
        public void EachMissingPartIsReportedWithLineAndElement()
        {
            var model = Restore();
            var line = model.Lines[0];
            // Three parts are broken here. The expected messages come in the order CheckElements
            // reports them: archive, collector, password. Each one names the line and the element,
            // and for the password the database Line1_Results.
            line.Archive.Path = "";
            line.ResultDb.SqlServer.Password = null;
            line.Collector = null;

            Assert.Equal(new[]
            {
                Lang.FacModeMsgPathMissing + "Line1/" + Lang.FacModArchive,
                Lang.FacModeMsgElementNull + "Line1/" + Lang.FacModCollector,
                Lang.FacModeMsgPasswordMissing + "Line1/Line1_Results"
            }, Check(model));
        }

        [Fact]
        public void EmptyModelIsReportedEmpty()
        {
            // A model made without a path or lines gives only the empty message.
            Assert.Equal(new[] { Lang.FacModeMsgEmpty }, Check(new FactoryModel()));
        }
    }

    public class LoginObjectTests
    {
        /// <summary>LoginWindow sets boolLogin only when setting Password throws nothing.</summary>
        [Fact]
        public void OnlyTheMatchingPasswordIsAccepted()
        {
            // The password check is case-sensitive. "secret#1" fails with the login failure text,
            // an empty entry fails with the password prompt text, and only the exact "Secret#1"
            // throws nothing.
            var login = new LoginObject("Secret#1");
            Assert.Equal(Lang.MsgLoginFail, Assert.Throws<ApplicationException>(() => login.Password = "secret#1").Message);
            Assert.Equal(Lang.MsgLoginPassword, Assert.Throws<ApplicationException>(() => login.Password = "").Message);
            Assert.Null(Record.Exception(() => login.Password = "Secret#1"));
        }
    }

    public class WildcardTests
    {
        [Fact]
        public void WildcardMatchesWholeNamesOnly()
        {
            // '?' matches exactly one character, so "Line12" fails. The match is anchored at the
            // end, so ".old" fails. The '.' is literal, so "Xbak" fails.
            var wildcard = new Wildcard("Line?_*.bak");
            Assert.True(wildcard.IsMatch("Line1_Results.bak"));
            Assert.False(wildcard.IsMatch("Line12_Results.bak"));
            Assert.False(wildcard.IsMatch("Line1_Results.bak.old"));
            Assert.False(wildcard.IsMatch("Line1_ResultsXbak"));
        }
    }

    public class LogTests
    {
        [Fact]
        public void InfoLogNumbersEntriesAndKeepsThemInItsFile()
        {
            // Entries are numbered 1 and 2 in the order they are written. The overload without a
            // script restores with a null Script, and the type is kept as its name.
            var file = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + ".xml");
            var log = new InfoLog { InstancePath = file };
            log.PrintToLog("Database loaded", UiMessage.eType.Info);
            log.PrintToLog("Line1_Results: ShrinkLogFile.sql: failed", "ShrinkLogFile.sql", UiResult.eType.Error);
            log.SaveToXML();

            // A new InfoLog pointing at the same file reads the entries back, so the values come
            // from the file and not from memory.
            var restored = new InfoLog { InstancePath = file }.RestoreFromXML();
            Assert.Equal(new[] { (1, "Database loaded", (string)null, "Info"), (2, "Line1_Results: ShrinkLogFile.sql: failed", "ShrinkLogFile.sql", "Error") },
                restored.Log.Select(i => (i.Id, i.Info, i.Script, i.Type)));
        }

        [Fact]
        public void MessagesListHandsOutEachMessageOnceInOrder()
        {
            // Messages come out in the order they were added. An empty string means none are left,
            // and adding after that works again.
            var messages = new MessagesList();
            messages.AddMessageToList("first");
            messages.AddMessageToList("second");
            Assert.Equal("first", messages.IterateList());
            Assert.Equal("second", messages.IterateList());
            Assert.Equal("", messages.IterateList());
            messages.AddMessageToList("third");
            Assert.Equal("third", messages.IterateList());
        }
    }

    public class ModuleTreeTests
    {
        /// <summary>
        /// Flattens the tree depth-first: each module comes first, then its submodules in order.
        /// </summary>
        private static IEnumerable<Module> Modules(Module module) =>
            new[] { module }.Concat(module.SubModules.SelectMany(Modules));

        [Theory]
        [InlineData("ProdDbConf.xml")]
        [InlineData("ShrinkDbConf.xml")]
        public void ModuleTreeRestoresWithAScriptForEveryModule(string file)
        {
            var folder = AppDomain.CurrentDomain.BaseDirectory;
            var tree = new ModuleTree(Path.Combine(folder, file)).RestoreFromXML();

            Assert.NotNull(tree.Root);
            var scripts = Modules(tree.Root).Where(m => m.Class == "ExecSqlScript").ToList();
            Assert.NotEmpty(scripts);
            // Module paths use backslashes and are converted to the platform separator before the
            // file check. The path is the failure message.
            Assert.All(scripts, m => Assert.True(File.Exists(Path.Combine(folder, "SqlScripts", m.Path.Replace('\\', Path.DirectorySeparatorChar))), m.Path));
        }
    }
}
