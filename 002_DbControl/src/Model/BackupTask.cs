/*
 * Describes one file-archiving job stored as XML. It holds a source, a batch file to run, a
 * filter, a destination and an Active flag. Assigning Execute derives the non-serialized ArcTask
 * and ArcType from the batch-file name, so those two follow the XML value.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Xml;

namespace DbControl.Model
{
    public class BackupTask : ISerializableObject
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
                // Only three exact, case-sensitive names are recognised. Any other name, or a null
                // Value, keeps the previous ArcTask and ArcType. For example, "MoveFiles.bat"
                // gives Move with Backup, and "DeleteFiles.bat" gives Delete with Deletion.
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

        [XmlElement("Destination")]
        public ElementAttributePair Destination { get; set; }

        [XmlIgnore]
        public ArchiveTask ArcTask { get; set; }

        [XmlIgnore]
        public ArchiveType ArcType { get; set; }
        #endregion

        #region Constructors
        /// <summary>
        /// The defaults describe a copy backup with a Within filter and empty source and
        /// destination.
        /// </summary>
        public BackupTask()
        {
            Source = new ElementAttributePair();
            Execute = new ElementAttributePair("CopyFiles.bat");
            Filter = new Filter(FilterType.Within);
            Destination = new ElementAttributePair();
            ArcType = ArchiveType.Backup;
            ArcTask = ArchiveTask.Copy;
        }
        #endregion
    }
}
