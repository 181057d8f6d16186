/*
 * Wraps one string carried in a Value XML attribute, which lets elements such as Source or Execute
 * hold a path or batch-file name. The parameterless constructor leaves Value null.
 */
using System.Xml.Serialization;
using System.Windows;
using System.Xml;

namespace DbControl.Model
{
    public class ElementAttributePair : ISerializableObject
    {
        #region Properties
        [XmlIgnore]
        public string InstancePath { get; set; }

        [XmlAttribute("Value", DataType = "string")]
        public string Value { get; set; }
        #endregion

        #region Constructors

        public ElementAttributePair()
        {
        }

        public ElementAttributePair(string value)
        {
            Value = value;          
        }
        #endregion
    }
}
