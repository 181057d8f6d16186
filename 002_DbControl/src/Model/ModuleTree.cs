using System.Collections.Generic;
using System.Xml.Serialization;

namespace DbControl.Model
{
    /// <summary>
    /// The class module represents and contains information about each AnalysisModule.
    /// </summary>
    public class Module
    {
        /// <summary>
        /// XML attribute names are case-sensitive and mixed in style ("class" versus "Batch"); they
        /// must match existing files exactly.
        /// </summary>
        [XmlAttribute("class", DataType = "string")]
        public string Class { get; set; }
        
        [XmlAttribute("instance", DataType = "string") ]
        public string Instance { get; set; }

        [XmlAttribute("userName", DataType = "string")]
        public string Name { get; set; }

        [XmlAttribute("Batch", DataType = "boolean")]
        public bool BatchActive { get; set; }

        [XmlAttribute("Path", DataType = "string")]
        public string Path { get; set; }

        /// <summary>
        /// Modules nest recursively through SubModules, giving the tree of any depth.
        /// </summary>
        [XmlArray("Modules"), XmlArrayItem("module")]
        public List<Module> SubModules { get; set; }

        /// <summary>
        /// SubModules starts empty so a leaf read from XML without a Modules element still has a
        /// usable list.
        /// </summary>
        public Module()
        {
            SubModules = new List<Module>();
        }
    }

    /// <summary>
    /// The class describes a full tree structure of modules.
    /// </summary>
    public class ModuleTree : ISerializableObject
    {
        /// <summary>
        /// InstancePath and Name stay out of the file; InstancePath only says where the file lives.
        /// </summary>
        [XmlIgnore]
        public string InstancePath { get; set; }
        [XmlIgnore]
        public string Name { get; set; }

        [XmlElement("Root")]
        public Module Root { get; set; }

        /// <summary>
        /// A new instance.
        /// </summary>
        public ModuleTree()
        {
        }

        /// <summary>
        /// Path of this module instance.
        /// </summary>
        /// <param name="path"></param>
        public ModuleTree(string path)
        {
            InstancePath = path;
        }

        /// <summary>
        /// Save this module to XML.
        /// </summary>
        public bool SaveToXML()
        {
            return ObjectSerializer<ModuleTree>.Serialize(this);
        }

        /// <summary>
        /// Load module from XML.
        /// </summary>
        /// <returns></returns>
        public ModuleTree RestoreFromXML()
        {
            return ObjectSerializer<ModuleTree>.Deserialize(this);
        }
    }
}
