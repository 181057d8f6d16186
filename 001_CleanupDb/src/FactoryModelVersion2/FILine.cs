/*
 * Models one production line as an XML-serializable node that bundles its archive, collector,
 * result database and task list. The first three constructors create all four children, and the
 * name-and-location constructor passes the line name and server down so each child is built for
 * that line. PropagateLineName later writes one line name into every child and every task, since
 * each of them holds its own copy.
 */
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion2
{
    public class FILine : ISerializableObject
    {
        #region properties
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlElement("Archive")]
        public FIArchive Archive { get; set; }

        [XmlElement("Collector")]
        public FICollector Collector { get; set; }

        [XmlElement("ResultDb")]
        public FISqlDb ResultDb { get; set; }

        [XmlElement("Tasks")]
        public FITasks Tasks { get; set; }
        #endregion

        #region fields
        /// <summary>
        /// Default path key for this node; only the five-argument constructor replaces it, with the
        /// line name.
        /// </summary>
        [XmlIgnore]
        private string instancePath = "Line";
        #endregion

        #region constructors              
        public FILine()
        {
            Name = "QuavoriaData";
            Archive = new FIArchive();
            Collector = new FICollector();
            ResultDb = new FISqlDb();
            Tasks = new FITasks();
        }

        public FILine(string name)
        {
            Name = name;
            Archive = new FIArchive();
            Collector = new FICollector();
            ResultDb = new FISqlDb();
            Tasks = new FITasks();
        }

        public FILine(string name, FIServer location)
        {
            Name = name;
            Archive = new FIArchive(name, location);
            Collector = new FICollector(name, location);
            ResultDb = new FISqlDb(name);
            Tasks = new FITasks(name);
        }

        public FILine(string name,
                      FIArchive archive,
                      FICollector collector,
                      FISqlDb resultDb,
                      FITasks tasks)
        {
            InstancePath = name;
            Name = name;
            Archive = archive;
            Collector = collector;
            ResultDb = resultDb;
            Tasks = tasks;
        }
        #endregion

        #region methods
        /// <summary>
        /// Needs Archive, Collector, ResultDb and Tasks to be non-null. The first three
        /// constructors guarantee that; the five-argument one does so only when its arguments are
        /// non-null.
        /// </summary>
        public void PropagateLineName(string name)
        {
            Archive.Line = name;
            Collector.Line = name;
            ResultDb.Line = name;
            Tasks.Line = name;
            foreach(FITask task in Tasks.Tasks)
            {
                task.Line = name;
            }
        }
        #endregion
    }
}
