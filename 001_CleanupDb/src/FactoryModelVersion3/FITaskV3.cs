/*
 * Describes one scheduled task of a line, whose Type sets both its InstancePath and its
 * InternalCode: cleanup 7, file management 8. Type, Name and ServerLocation are serialized, but
 * the server object and Line are not, and setting the server copies its name into ServerLocation.
 * Only the four-argument constructor sets Type, so tasks built another way keep a null path and
 * code 0 until Type is assigned.
 */
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FITaskV3 : ISerializableObject
    {
        #region properties
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlIgnore]
        public int InternalCode { get { return internalCode; } }

        [XmlIgnore]
        public string Line { get; set; }

        [XmlAttribute]
        public TaskType Type
         {
            get { return type; }
            // Other TaskType values are stored but keep the previous path and code.
            set {
                     type = value;
                     if (value == TaskType.CleanupDb)
                     {
                         InstancePath = "CleanupDb";
                         internalCode = 7;
                     }
                     else if (value == TaskType.ManageFiles)
                     {
                         InstancePath = "ManageFiles";
                         internalCode = 8;
                     }
                 }
        }

        [XmlAttribute("ServerLocation", DataType = "string")]
        public string ServerLocation { get; set; }

        [XmlIgnore]
        public FIServerV3 Location
        {
            get { return location; }
            set
            {
                // Returns early on the current value; a new null value throws when its Name is
                // read.
                if (value == location) { return; }
                location = value;
                ServerLocation = location.Name;
            }
        }
        #endregion

        #region fields
        [XmlIgnore]
        private string instancePath;

        [XmlIgnore]
        private int internalCode;

        private TaskType type;

        [XmlIgnore]
        private FIServerV3 location;
        #endregion

        #region constructor / destructor
        public FITaskV3()
        {
            Location = new FIServerV3();
        }

        public FITaskV3(string line)
        {
            Location = new FIServerV3();
            Line = line;
        }

        /// <summary>
        /// Type is set before Location, so InstancePath is already set even if a null location then
        /// throws.
        /// </summary>
        public FITaskV3(string name, string line, TaskType type, FIServerV3 location)
        {
            Name = name;
            Line = line;
            Type = type;
            Location = location;
            ServerLocation = location.Name;
        }
        #endregion
    }
}
