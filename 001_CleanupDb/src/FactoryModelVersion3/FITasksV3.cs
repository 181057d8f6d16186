/*
 * Wraps a line's task list as an XML node: the collection serializes as a Tasks element with one
 * Task item per entry, while Line and the path key do not. Both constructors create an empty
 * observable collection, so callers can add tasks without a null check. InternalCode is fixed at
 * 6.
 */
using System.Collections.ObjectModel;
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FITasksV3 : ISerializableObject
    {
        #region properties
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlIgnore]
        public int InternalCode { get { return internalCode; } }

        [XmlIgnore]
        public string Line { get; set; }
        #endregion

        #region fields
        [XmlArray("Tasks")]
        [XmlArrayItem("Task")]
        public ObservableCollection<FITaskV3> Tasks { get; set; }

        [XmlIgnore]
        private string instancePath = "Tasks";

        [XmlIgnore]
        private int internalCode = 6;
        #endregion

        #region constructor / destructor
        public FITasksV3()
        {
            Tasks = new ObservableCollection<FITaskV3>();
        }

        public FITasksV3(string line)
        {
            Line = line;
            Tasks = new ObservableCollection<FITaskV3>();
        }
        #endregion

        #region methods
        /// <summary>
        /// Restores the same path key the field initializer sets.
        /// </summary>
        public void UpdateInstancePath()
        {
            InstancePath = "Tasks";
        }
        #endregion
    }
}
