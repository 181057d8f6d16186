/*
 * Root of the file-management settings. It holds backup and deletion task lists, serialized as
 * BackupTasks and DeleteTasks elements, and hands saving and loading to ObjectSerializer.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;
using System.Windows;

namespace DbControl.Model
{
    public class ManageFilesModel : ISerializableObject
    {
        #region Properties

        [XmlIgnore]
        public string InstancePath { get; set; }

        [XmlIgnore]
        public string Name { get; set; }

        [XmlArray("BackupTasks")]
        [XmlArrayItem("BackupTask")]
        public ObservableCollection<BackupTask> BackupTasks { get; set; }
        /// <summary>
        /// Each deletion task is written as a DeletionTask element, not DeleteTask.
        /// </summary>
        [XmlArray("DeleteTasks")]
        [XmlArrayItem("DeletionTask")]
        public ObservableCollection<DeleteTask> DeleteTasks { get; set; }

        #endregion

        #region Constructors
        public ManageFilesModel()
        {
            BackupTasks = new ObservableCollection<BackupTask>();
            DeleteTasks = new ObservableCollection<DeleteTask>();
        }

        /// <summary>
        /// Both constructors start with empty lists, so tasks can be added without null checks.
        /// This one also records the path, which is not written to the XML.
        /// </summary>
        public ManageFilesModel(string path)
        {
            InstancePath = path;
            BackupTasks = new ObservableCollection<BackupTask>();
            DeleteTasks = new ObservableCollection<DeleteTask>();
        }
        #endregion

        #region serialization
        public void SaveToXML()
        {
            ObjectSerializer<ManageFilesModel>.Serialize(this);
        }

        /// <summary>
        /// The loaded model comes back only as the return value and is not copied into this
        /// instance.
        /// </summary>
        public ManageFilesModel RestoreFromXML()
        {
            return ObjectSerializer<ManageFilesModel>.Deserialize(this);
        }
        #endregion
    }
}
