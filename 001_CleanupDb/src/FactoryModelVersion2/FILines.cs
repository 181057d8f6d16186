/*
 * Holds a named list of lines that serializes as a Lines element with one Line item per entry. The
 * constructor sets the name and path key to "Lines" and starts with an empty list, so callers can
 * add lines without a null check.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion2
{
    public class FILines : ISerializableObject
    {
        #region properties
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlArray("Lines")]
        [XmlArrayItem("Line")]
        public List<FILine> Lines { get; set; }
        #endregion

        #region fields
        [XmlIgnore]
        private string instancePath = "Lines";
        #endregion

        public FILines()
        {
            Name = "Lines";
            Lines = new List<FILine>();
        }
    }
}
