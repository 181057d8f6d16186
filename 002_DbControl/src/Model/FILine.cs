/*
 * Groups everything configured for one production line: its archive, collector, result database
 * and task list, each mapped to its own XML element. Constructors either create empty defaults or
 * seed every part from the line name and server. PropagateLineName copies the name back into parts
 * whose Line is not read from XML.
 */
using System.Xml.Serialization;
using DbControl.Model;
using System.Windows;

namespace DbControl.Model
{
    public class FILine : ISerializableObject
    {

        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlIgnore]
        private string instancePath = LangResource.LangResource.FILine;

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

        //Constructors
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
            // The archive and the collector receive the same FIServer object, so later changes to
            // its name or state show in both.
            Archive = new FIArchive(name, location);
            Collector = new FICollector(name, location);
            ResultDb = new FISqlDb(name);
            Tasks = new FITasks(name);
        }

        public FILine(string name, FIArchive archive, FICollector collector, FISqlDb resultDb, FITasks tasks)
        {
            // Unlike the other constructors, this one starts InstancePath as the line name;
            // UpdateInstancePath restores the resource value.
            InstancePath = name;
            Name = name;
            Archive = archive;
            Collector = collector;
            ResultDb = resultDb;
            Tasks = tasks;
        }

        public void UpdateInstancePath()
        {
            InstancePath = LangResource.LangResource.FILine;
        }

        public void PropagateLineName(string name)
        {
            // The Archive.Line setter also rebuilds Archive.Path whenever the name differs,
            // replacing any path read from XML.
            this.Archive.Line = name;
            this.Collector.Line = name;
            this.ResultDb.Line = name;
            this.Tasks.Line = name;
            foreach (FITask task in this.Tasks.Tasks)
            {
                task.Line = name;
            }
        }
    }
}
