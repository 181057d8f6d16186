/*
 * Describes one server in the version-3 factory XML, with its name and flags as attributes;
 * FactoryModel links archives, collectors, tasks and SQL servers to these entries by matching
 * Name.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FIServerV3 : ISerializableObject
    {
        private bool couldConnect;

        /// <summary>
        ///   Server does not ned an instancepath
        /// </summary>
        [XmlIgnore]
        private string instancePath = "Server";
        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }
        /// <summary>
        /// Get-only and never assigned, so always 0.
        /// </summary>
        [XmlIgnore]
        public int InternalCode { get; }

        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }
        /// <summary>
        /// Not serialized, so after loading it is the empty list created by the parameterless
        /// constructor.
        /// </summary>
        [XmlIgnore]
        public List<FIDiskV3> Disks { get; set; }
        [XmlAttribute("CouldConnect", DataType = "boolean")]
        public bool CouldConnect { get { return couldConnect; } set { couldConnect = value; } }
        [XmlAttribute("IsWmiEnabled", DataType = "boolean")]
        public bool IsWmiEnabled { get; set; }
        [XmlAttribute("LoadTasks", DataType = "boolean")]
        public bool LoadTasks { get; set; }
        /// <summary>
        /// Marks the entry that FactoryModel.GetLocalServer renames to the current machine name.
        /// </summary>
        [XmlAttribute("IsLocal", DataType = "boolean")]
        public bool IsLocal { get; set; }
       


        public FIServerV3()
        {
            Disks = new List<FIDiskV3>();
        }

        public FIServerV3(string serverName)
        {
            InstancePath = serverName;
            Name = serverName;
            Disks = new List<FIDiskV3>();
        }

        /// <summary>
        ///   Server Object does not ned an instancepath
        /// </summary>
        public void UpdateInstancePath()
        {
            this.InstancePath = "Server";
        }
    }
}
