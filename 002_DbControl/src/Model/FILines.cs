/*
 * Wraps a named list of FILine entries, written to XML as a Lines element with one Line child per
 * entry; the constructor names it "Lines" and starts with an empty list.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace DbControl.Model
{
    public class FILines : ISerializableObject
    {
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlIgnore]
        private string instancePath = LangResource.LangResource.FILines;

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlArray("Lines")]
        [XmlArrayItem("Line")]
        public List<FILine> Lines { get; set; }

        public FILines()
        {
            this.Name = "Lines";
            Lines = new List<FILine>();
        }

        public void UpdateInstancePath()
        {
            InstancePath = LangResource.LangResource.FILines;
        }
    }
}
