/*
 * Describes a deletion job stored as XML, with a source, a batch file and a filter but no
 * destination. Its Execute setter repeats the batch-name mapping used for backups. As a result,
 * ArcTask and ArcType follow whatever batch name is assigned, even a copy or move script.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Xml;

namespace DbControl.Model
{
    public class DeleteTask : ISerializableObject
    {
        private ElementAttributePair execute;

        #region Content
        [XmlIgnore]
        public string InstancePath { get; set; }

        [XmlAttribute("Active", DataType = "boolean")]
        public bool Active { get; set; }

        [XmlElement("Source")]
        public ElementAttributePair Source { get; set; }

        [XmlElement("Execute")]
        public ElementAttributePair Execute 
        {
            get { return execute; }
            set
            {
                // Names are matched exactly. An unrecognised name leaves ArcTask and ArcType as
                // they were, which after construction is Delete and Deletion.
                execute = value;
                if (value.Value == "CopyFiles.bat")
                {
                    ArcTask = ArchiveTask.Copy;
                    ArcType = ArchiveType.Backup;
                }
                if (value.Value == "MoveFiles.bat")
                {
                    ArcTask = ArchiveTask.Move;
                    ArcType = ArchiveType.Backup;
                }
                if (value.Value == "DeleteFiles.bat")
                {
                    ArcTask = ArchiveTask.Delete;
                    ArcType = ArchiveType.Deletion;
                }
            }
        }
        
        [XmlElement("Filter")]
        public Filter Filter { get; set; }

        [XmlIgnore]
        public ArchiveTask ArcTask { get; set; }

        [XmlIgnore]
        public ArchiveType ArcType { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// Defaults to the delete batch file with a Prior filter and an empty source.
        /// </summary>
        public DeleteTask()
        {
            Source = new ElementAttributePair();
            Execute = new ElementAttributePair("DeleteFiles.bat");
            Filter = new Filter(FilterType.Prior);
            ArcType = ArchiveType.Deletion;
            ArcTask = ArchiveTask.Delete;
        }

        /// <summary>
        /// Keeps the given source and filter objects by reference, so later edits through either
        /// reference show up in this task.
        /// </summary>
        public DeleteTask(ElementAttributePair source, Filter filter)
        {
            Source = source;
            Execute = new ElementAttributePair("DeleteFiles.bat");
            Filter = filter;
            ArcType = ArchiveType.Deletion;
            ArcTask = ArchiveTask.Delete;
        }
        #endregion
    }
}
