/*
 * Holds a filter kind with two integer parameters, written as the Type, Value and Range XML
 * attributes. Each constructor sets a leading subset of these. Any value not given stays 0, and
 * Type stays at the enum's default when the parameterless constructor is used.
 */
using System;
using System.Xml.Serialization;
using System.Windows;
using System.Xml;

namespace DbControl.Model
{
    public class Filter : ISerializableObject
    {
        #region Properties

        #region Content
        [XmlIgnore]
        public string InstancePath { get; set; }

        [XmlAttribute("Type")]
        public FilterType Type { get; set; }

        [XmlAttribute("Value", DataType = "int")]
        public int Value { get; set; }

        [XmlAttribute("Range", DataType = "int")]
        public int Range { get; set; }
        #endregion
        #endregion

        #region Constructors
        public Filter()
        {
        }

        public Filter(FilterType type)
        {
            Type = type;
        }

        public Filter(FilterType type, int value)
        {
            Type = type;
            Value = value;
        }

        public Filter(FilterType type, int value, int range)
        {
            Type = type;
            Value = value;
            Range = range;
        }
        #endregion
    }
}
