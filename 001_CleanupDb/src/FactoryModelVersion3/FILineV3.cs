/*
 * Describes one production line in the version-3 factory XML, with its archive, collector, result
 * database and tasks as child elements and its name as an attribute. PropagateLineName copies the
 * line's name into every child so each one knows its owning line; FactoryModel.PropagateList2Model
 * calls it for each line after loading.
 */
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FILineV3 : ISerializableObject
    {
        [XmlElement("Archive")]
        public FIArchiveV3 Archive { get; set; }
        [XmlElement("Collector")]
        public FICollectorV3 Collector { get; set; }
        [XmlElement("ResultDb")]
        public FISqlDbV3 ResultDb { get; set; }
        [XmlElement("Tasks")]
        public FITasksV3 Tasks { get; set; }
        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        /// <summary>
        /// FILine does not ned an instancepath
        /// </summary>
        [XmlIgnore]
        private string instancePath = "Line";
        [XmlIgnore]
        private int internalCode = 0;
        /// <summary>
        /// Not serialized; it is "Line" except after the five-argument constructor, which sets it
        /// to the line name, and UpdateInstancePath sets it back to "Line".
        /// </summary>
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        /// <summary>
        /// Always 0, because the backing field is never assigned.
        /// </summary>
        [XmlIgnore]
        public int InternalCode { get { return internalCode; } }
        /// <summary>
        /// XmlSerializer uses this constructor. The children start empty and are replaced by
        /// deserialized elements where those exist, and the name falls back to a fixed default.
        /// </summary>
        public FILineV3()
        {
            this.Name = "QuavoriaData";
            this.Archive = new FIArchiveV3();
            this.Collector = new FICollectorV3();
            this.ResultDb = new FISqlDbV3(QuavoriaDbType.ResultDb);
            this.Tasks = new FITasksV3();
        }

        public FILineV3(string name)
        {
            this.Name = name;
            this.Archive = new FIArchiveV3();
            this.Collector = new FICollectorV3();
            this.ResultDb = new FISqlDbV3(QuavoriaDbType.ResultDb);
            this.Tasks = new FITasksV3();
        }

        public FILineV3(string name, FIServerV3 location)
        {
            this.Name = name;
            this.Archive = new FIArchiveV3(name, location);
            this.Collector = new FICollectorV3(name, location);
            this.ResultDb = new FISqlDbV3(name, QuavoriaDbType.ResultDb);
            this.Tasks = new FITasksV3(name);
        }

        public FILineV3(string name, FIArchiveV3 archive, FICollectorV3 collector, FISqlDbV3 resultDb, FITasksV3 tasks)
        {
            this.InstancePath = name;
            this.Name = name;
            this.Archive = archive;
            this.Collector = collector;
            this.ResultDb = resultDb;
            this.Tasks = tasks;
        }

        /// <summary>
        ///  Line Object does not ned an instancepath
        /// </summary>
        public void UpdateInstancePath()
        {
            this.InstancePath = "Line";
        }

        /// <summary>
        /// Archive, Collector, ResultDb, Tasks and the task list must all be non-null; a null one
        /// throws NullReferenceException.
        /// </summary>
        public void PropagateLineName(string name)
        {
            this.Archive.Line = name;
            this.Collector.Line = name;
            this.ResultDb.Line = name;
            this.Tasks.Line = name;
            foreach (var task in this.Tasks.Tasks)
            {
                task.Line = name;
            }
        }

    }
}
