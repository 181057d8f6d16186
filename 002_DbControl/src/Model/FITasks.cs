/*
 * Holds a line's scheduled tasks in an observable collection, written as a Tasks element with one
 * Task child each; Line is kept only in memory.
 */
using System.Xml.Serialization;
using System.Collections.ObjectModel;
using DbControl.Model;
using System.Windows;

namespace DbControl.Model
{
    public class FITasks : ISerializableObject
    {

        [XmlIgnore]
        public string InstancePath { get { return instancePath; } set { instancePath = value; } }

        [XmlIgnore]
        private string instancePath = LangResource.LangResource.FITasks;

        [XmlIgnore]
        public string Line { get; set; }

        [XmlArray("Tasks")]
        [XmlArrayItem("Task")]
        public ObservableCollection<FITask> Tasks { get; set; }

        //Constructors
        public FITasks()
        {
            // Every constructor creates the collection, so callers such as
            // FILine.PropagateLineName can iterate it without a null check.
            Tasks = new ObservableCollection<FITask>();
        }

        public FITasks(string line)
        {
            Line = line;
            Tasks = new ObservableCollection<FITask>();
        }

        public void UpdateInstancePath()
        {
            InstancePath = LangResource.LangResource.FITasks;
        }


    }




}
