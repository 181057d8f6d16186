/*
 * Describes the service that collects a line's data, as an XML node with a name and the server it
 * runs on. The server object is not serialized; its setter copies the server's name into
 * ServerLocation, which is. Line is also ignored, so it has to be set again after loading. The
 * first two constructors give the same default service name.
 */
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FICollectorV3 : ISerializableObject
    {
        #region properties
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlIgnore]
        public int InternalCode { get { return internalCode; } }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlIgnore]
        public string Line { get; set; }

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
        private string instancePath = "Collector";

        /// <summary>
        /// Set once here and exposed read-only through InternalCode.
        /// </summary>
        private int internalCode = 2;

        [XmlIgnore]
        private FIServerV3 location;
        #endregion

        #region construsctor / destructor
        public FICollectorV3()
        {
            Name = "Quavoria.Collector.Service.QuavoriaData";
            Location = new FIServerV3();
        }

        /// <summary>
        /// A null location equals the initial null field, so the setter returns early and the next
        /// line throws when it reads the Name.
        /// </summary>
        public FICollectorV3(string line, FIServerV3 location)
        {
            Name = "Quavoria.Collector.Service.QuavoriaData";
            Line = line;
            Location = location;
            ServerLocation = location.Name;
        }

        public FICollectorV3(string name, string line, FIServerV3 location)
        {
            Name = name;
            Line = line;
            Location = location;
            ServerLocation = location.Name;
        }
        #endregion

        #region methods
        public void UpdateInstancePath()
        {
            InstancePath = "Collector";
        }
        #endregion
    }
}
