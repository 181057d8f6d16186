/*
 * Describes one scheduled task of a line: its name, task type, the server it runs on and the
 * owning line, which is not serialized. Its InstancePath is derived from Type instead of from a
 * resource text.
 */
using System;
using System.Xml.Serialization;
using DbControl.Model;
using System.Windows;

namespace DbControl.Model
{
    public class FITask : ISerializableObject
    {


        [XmlIgnore]
        private string instancePath;

        private TaskType type;

        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }


        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }

        [XmlIgnore]
        public string Line { get; set; }

        /// <summary>
        /// Every assignment sets InstancePath: CleanupDb gives "CleanupDb" and any other value
        /// gives "ManageFiles". Until Type is assigned, InstancePath stays null.
        /// </summary>
        [XmlAttribute()]
        public TaskType Type { get { return type; } set { type = value; if (value == TaskType.CleanupDb) InstancePath = "CleanupDb"; else InstancePath = "ManageFiles"; } }

        [XmlElement()]
        public FIServer Location { get; set; }

        //Constructors
        public FITask()
        {
            Location = new FIServer();
        }

        public FITask(string line)
        {
            Location = new FIServer();
            Line = line;
        }

        public FITask(string name, string line, TaskType type, FIServer location)
        {
            Name = name;
            Line = line;
            Type = type;
            Location = location;
        }
    }


}
