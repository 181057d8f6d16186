/*
 * Describes a SQL Server instance for XML: the instance name, the host's name in ServerLocation
 * and the login settings. DataSource is computed on read from those two names. The host object is
 * not serialized; setting it copies its Name into ServerLocation, so the host name is what a save
 * keeps.
 */
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FISqlServerV3 : ISerializableObject
    {
        #region properties

        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get { return name; } set { if (value == name) return; name = value; } }

        [XmlIgnore]
        public int InternalCode { get; }

        [XmlAttribute("ServerLocation", DataType = "string")]
        public string ServerLocation { get; set; }

        [XmlIgnore]
        public FIServerV3 Location
        { 
            get {  return location; }
            set {
                // Returns early on the current value; a new null value throws when its Name is
                // read.
                if (value == location) { return; }
                location = value;
                ServerLocation = location.Name;
            }
        }

        [XmlIgnore]
        public string DataSource
        {
            // Default instance names give the host alone, and others append the instance:
            // ServerLocation "SRV1" with Name "(local)" gives "SRV1", and with Name "SQL01" gives
            // "SRV1\SQL01".
            get
            {
                if (string.IsNullOrEmpty(Name) | Name == "default" | Name == "local" | Name == "(local)") return ServerLocation;
                else return ServerLocation + "\\" + Name;
            }
            set
            {
                if (value == dataSource) return;
                dataSource = value;
            }
        }

        [XmlAttribute("User", DataType = "string")]
        public string UserId { get; set; }

        [XmlAttribute("Password", DataType = "string")]
        public string Password { get; set; }

        [XmlAttribute("IntegratedSecurity", DataType = "boolean")]
        public bool IntegratedSecurity { get; set; }

        [XmlIgnore]
        public bool CouldConnect
        {
            get { return couldConnect; }
            set { couldConnect = value; }
        }
        #endregion

        #region fields

        [XmlIgnore]
        private string instancePath = "SqlServer";

        [XmlAttribute("Name", DataType = "string")] 
        private string name;

        [XmlIgnore]
        private FIServerV3 location;

        [XmlIgnore]
        private string dataSource;

        [XmlIgnore]
        private bool couldConnect;
        #endregion

        #region constructor / destructor
        public FISqlServerV3()
        {
            Location = new FIServerV3();
        }

        public FISqlServerV3(string name)
        {
            Name = name;
            Location = new FIServerV3();
        }

        /// <summary>
        /// ServerLocation is written before Location, so a null location throws on the first read
        /// of its Name.
        /// </summary>
        public FISqlServerV3(string name, FIServerV3 location, bool integratedSecurity, string userId = null, string password = null)
        {
            Name = name;
            ServerLocation = location.Name;
            Location = location;
            IntegratedSecurity = integratedSecurity;
            UserId = userId;
            Password = password;
        }
        #endregion

        #region methods
        public void UpdateInstancePath()
        {
            InstancePath = "SqlServer";
        }
        #endregion
    }
}
