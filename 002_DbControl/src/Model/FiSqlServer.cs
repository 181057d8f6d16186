/*
 * XML-serializable connection description for one SQL Server instance: instance Name, a FIServer
 * Location, credentials and an integrated-security flag. DataSource is computed from Location and
 * Name on each read rather than stored, and it is excluded from XML along with InstancePath.
 */
using System.Xml.Serialization;
using DbControl.LangResource;

namespace DbControl.Model
{
    public class FISqlServer : ISerializableObject
    {
        /// <summary>
        /// XmlSerializer writes only public members, so the Name attribute in the XML comes from
        /// the Name property below, not from this field.
        /// </summary>
        [XmlAttribute("Name", DataType = "string")]
        private string name;
        [XmlIgnore] private string dataSource;
        [XmlIgnore]
        public string InstancePath
        {
            get { return instancePath; }
            set { instancePath = value; }
        }


        [XmlAttribute("Name", DataType = "string")]
        public string Name
        {
            get { return name; }
            set
            {
                if (value == name) return;
                name = value;
            }
        }
        [XmlElement]
        public FIServer Location { get; set; }
        [XmlIgnore]
        public string DataSource
        {
            get
            {
                // An empty or "default" instance name yields just the host, e.g. "srv01";
                // otherwise "srv01\SQL1"; without a Location there is none. The stored dataSource
                // field is never read.
                if (Location == null) return null;
                // The non-short-circuit | evaluates both sides; a null Name compares unequal to
                // "default" without throwing.
                if (string.IsNullOrEmpty(Name) | Name == "default") return Location.Name;
                else return (Location.Name + "\\" + Name);
            }

            set
            {
                if (value == dataSource) return;
                dataSource = value;
            }
        }
        [XmlAttribute("User", DataType = "string")]
        public string UserId { get; set; }
        /// <summary>
        /// Like UserId, stays null when the constructor's optional argument is omitted;
        /// XmlSerializer then leaves the attribute out of the XML.
        /// </summary>
        [XmlAttribute("Password", DataType = "string")]
        public string Password { get; set; }
        [XmlAttribute("IntegratedSecurity", DataType = "boolean")]
        public bool IntegratedSecurity { get; set; }
        [XmlIgnore] private string instancePath = LangResource.LangResource.FISqlServerInstance;

        public FISqlServer()
        {
            // Gives DataSource a Location to build from after default construction. The other
            // constructor accepts a null location, which makes DataSource null.
            Location = new FIServer();
        }
        public FISqlServer(string name, FIServer location, bool integratedSecurity, string userId = null, string password = null)
        {
            Name = name;
            Location = location;
            IntegratedSecurity = integratedSecurity;
            UserId = userId;
            Password = password;
        }

        /// <summary>
        /// Reads the FISqlServerInstance resource string again, overwriting any value set through
        /// InstancePath.
        /// </summary>
        public void UpdateInstancePath()
        {
            InstancePath = LangResource.LangResource.FISqlServerInstance;
        }
    }
}
