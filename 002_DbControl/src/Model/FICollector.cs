/*
 * Describes a line's collector service: a service name and the server it runs on, with a fixed
 * default name used by the first two constructors. Line is not serialized, so after loading it
 * stays empty until FILine.PropagateLineName sets it.
 */
using System.Xml.Serialization;

namespace DbControl.Model
{
    public class FICollector : ISerializableObject
    {
        [XmlIgnore]

        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        /// <summary>
        /// Starts from the resource text; UpdateInstancePath assigns the same resource value again.
        /// </summary>
        [XmlIgnore]
        private string instancePath = LangResource.LangResource.FICollector;

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }
        [XmlIgnore]
        public string Line { get; set; }

        [XmlElement]
        public FIServer Location { get; set; }

        public FICollector()
        {
            Name = "Quavoria.Collector.Service.QuavoriaData";
            Location = new FIServer();

        }

        public FICollector(string line, FIServer location)
        {
            this.Name = "Quavoria.Collector.Service.QuavoriaData";
            this.Line = line;
            this.Location = location;
        }

        public FICollector(string name, string line, FIServer location)
        {
            this.Name = name;
            this.Line = line;
            this.Location = location;

        }



        public void UpdateInstancePath()
        {
            InstancePath = LangResource.LangResource.FICollector;
        }

    }
}
