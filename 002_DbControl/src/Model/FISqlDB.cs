/*
 * XML-serializable description of a result database: Name is written as an attribute and SqlServer
 * as a child element, while InstancePath and Line are excluded. After deserialization through the
 * parameterless constructor, Line is therefore null and InstancePath holds the FIResultDb resource
 * string from the field initializer.
 */
using System.Xml.Serialization;
using DbControl.LangResource;

namespace DbControl.Model
{
    public class FISqlDb : ISerializableObject
    {
        [XmlIgnore]
        public string InstancePath
        {
            get { return instancePath; }
            set { instancePath = value; }
        }
        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }
        [XmlIgnore] public string Line { get; set; }
        [XmlElement]
        public FISqlServer SqlServer { get; set; }
        [XmlIgnore] private string instancePath = LangResource.LangResource.FIResultDb;

        public FISqlDb()
        {
            SqlServer = new FISqlServer();
        }
        public FISqlDb(string line)
        {
            Line = line;       
            SqlServer = new FISqlServer();
        }
        public FISqlDb(string name, string line, FISqlServer sqlServer)
        {
            Name = name;
            Line = line;
            SqlServer = sqlServer;
        }

        /// <summary>
        /// Reads the FIResultDb resource string again, replacing any value set through
        /// InstancePath.
        /// </summary>
        public void UpdateInstancePath()
        {
            InstancePath = LangResource.LangResource.FIResultDb;
        }
    }
}
