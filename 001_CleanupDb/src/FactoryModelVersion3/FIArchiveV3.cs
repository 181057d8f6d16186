/*
 * Describes one line's archive for XML: its name, its path and the server it lives on. The server
 * is kept as an ignored object, plus its name as the serialized ServerLocation attribute. Setting
 * Line fills Path with a relative default only while Path is empty. Setting Location copies the
 * server's name into ServerLocation, so that name is what survives a save and load.
 */
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FIArchiveV3 : ISerializableObject
    {
        #region properties
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlIgnore]
        public int InternalCode { get { return internalCode; } }

        [XmlIgnore]
        public string Line
        {
            get { return line; }
            set
            {
                if (value == line) return;
                line = value;
                if (string.IsNullOrEmpty(Path)) Path = "Archives\\" + line + "\\";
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
                // An assignment equal to the current value returns early; any other null value
                // throws when its Name is read.
                if (value == location) { return; }
                location = value;
                ServerLocation = location.Name;
            }
        }

        [XmlAttribute("Path", DataType = "string")]
        public string Path { get; set; }
        #endregion

        #region fields
        [XmlIgnore]
        private string instancePath = "Archives";

        /// <summary>
        /// Set once here and exposed read-only through InternalCode.
        /// </summary>
        private int internalCode = 1;

        [XmlIgnore]
        private string line;

        [XmlIgnore]
        private FIServerV3 location;
        #endregion

        #region constructor/destructor
        public FIArchiveV3()
        {
            Path = "D:\\Archives\\QuavoriaData\\";
            Location = new FIServerV3();
        }

        /// <summary>
        /// With line "L1", the Line setter first sets Path to "Archives\L1\", which the next line
        /// overwrites with "D:\Archives\L1\". A null location passes the setter's early return,
        /// because the field starts null, but throws on the ServerLocation line.
        /// </summary>
        public FIArchiveV3(string line, FIServerV3 location)
        {
            Name = line;
            Line = line;
            Path = "D:\\Archives\\" + line + "\\";
            Location = location;
            ServerLocation = location.Name;
        }

        /// <summary>
        /// Path is assigned last, so it replaces the relative default the Line setter wrote, even
        /// when path is null.
        /// </summary>
        public FIArchiveV3(string name, string line, string path, FIServerV3 location)
        {
            Name = name;
            Line = line;
            Location = location;
            ServerLocation = location.Name;
            Path = path;
        }
        #endregion

        #region methods
        public void UpdateInstancePath()
        {
            InstancePath = "Archives";
        }
        #endregion
    }
}
