using System.Diagnostics;
using System.Linq;
using Xunit;

namespace CleanupDb.Tests
{
    public class CleanupDbTests
    {
        [Fact]
        public void MissingLineArgumentIsReported()
        {
            var run = new CleanupDbRun();
            run.Run();

            var entry = Assert.Single(run.Entries());
            Assert.Equal(EventLogEntryType.Error, entry.Type);
            Assert.StartsWith("Input argument missing: Please specify the line.", entry.Message);
        }

        [Fact]
        public void FactoryDataPathThatDoesNotExistIsReported()
        {
            var run = new CleanupDbRun();
            run.SetAppSetting("FactoryData", "Missing/FactoryData.xml");
            run.Run("Line1");

            var entry = Assert.Single(run.Entries());
            Assert.Equal(EventLogEntryType.Error, entry.Type);
            Assert.Equal("The file path to the FactoryData.xml defined in the CleanupDb.exe.config does not exist. Please check: Missing/FactoryData.xml", entry.Message);
        }

        [Fact]
        public void LineThatFactoryDataDoesNotHoldIsReported()
        {
            var run = new CleanupDbRun();
            run.Run("Line9");

            var entry = Assert.Single(run.Entries());
            Assert.Equal(EventLogEntryType.Error, entry.Type);
            Assert.Equal("The FactoryData.xml does not contain a line with name Line9", entry.Message);
        }

        [Fact]
        public void LineWithoutCollectorIsWarnedAndScriptStillRun()
        {
            var run = new CleanupDbRun();
            run.UseFactoryData("FactoryDataNoCollector.xml");
            run.Run("Line1");

            var entries = run.Entries();
            Assert.Equal((EventLogEntryType.Warning, "The collector service is not properly defined for line Line1"), entries[0]);
            // No SQL Server listens, so the script's run ends in a logged connection error.
            Assert.Equal(EventLogEntryType.Error, entries[1].Type);
            Assert.StartsWith("Line1; Message: ", entries[1].Message);
        }

        [Fact]
        public void FactoryDataInVersion2IsRead()
        {
            var run = new CleanupDbRun();
            run.UseFactoryData("FactoryDataV2.xml");
            run.Run("Line1");

            var entry = run.Entries().First();
            Assert.Equal(EventLogEntryType.Error, entry.Type);
            Assert.StartsWith("Line1; Message: Collector.Line1 could not be stopped on OLDSRV01 because: ", entry.Message);
        }
    }
}
