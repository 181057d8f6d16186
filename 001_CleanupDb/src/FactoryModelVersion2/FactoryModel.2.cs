/*
 * XML-serializable model objects describing a plant's servers, scheduled tasks, archives,
 * collector service and SQL databases, each tied to its host through an FIServer held in Location.
 * XmlSerializer relies on the parameterless constructors, which create an empty Location,
 * SqlServer, Tasks or Disks so nested members are not null after default construction. The other
 * constructors take these values from the caller. InstancePath is never written to XML, and Line
 * is written only for FIArchive, so the other classes lose Line on a round trip. Some setters
 * derive other state: FITask.Type picks InstancePath, FIArchive.Line rebuilds Path, and
 * FIServer.CouldConnect raises PropertyChanged.
 */
using CleanupDb;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion2
{
    /// <summary>
    /// Host machine that other model objects point to through Location; only Name and IsLocal reach
    /// XML, so Disks and CouldConnect exist only at run time.
    /// </summary>
    public class FIServer : INotifyPropertyChanged, ISerializableObject
    {
        [XmlIgnore]
        private bool couldConnect;
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }
        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }
        [XmlIgnore]
        public List<FIDisk> Disks { get; set; }
        [XmlIgnore]
        public bool CouldConnect { get => couldConnect; set { couldConnect = value; OnPropertyChanged(nameof(CouldConnect)); } }
        [XmlAttribute("IsLocal", DataType = "boolean")]
        public bool IsLocal { get; set; }
        /// <summary>
        /// Default label kept by the parameterless constructor; the named constructor replaces it
        /// with the server name.
        /// </summary>
        [XmlIgnore]
        private string instancePath = "Server";

        public FIServer()
        {
            // Disks is XmlIgnore, so after deserialization it is this empty list rather than null.
            Disks = new List<FIDisk>();
        }

        public FIServer(string serverName)
        {
            InstancePath = serverName;
            Name = serverName;
            Disks = new List<FIDisk>();
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// The null-conditional call means raising the event with no subscribers does nothing.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

    /// <summary>
    /// Disk capacity figures; UsedSpace is computed only in the three-argument constructor and is
    /// not updated when Size or FreeSpace change later.
    /// </summary>
    public class FIDisk
    {
        public string Name { get; set; }
        public string DiskType { get; set; }
        public ulong Size { get; set; }
        public ulong FreeSpace { get; set; }
        public ulong UsedSpace { get; set; }

        public FIDisk()
        {

        }
        public FIDisk(string name, ulong size, ulong freeSpace)
        {
            Name = name;
            Size = size;
            FreeSpace = freeSpace;
            // For example, size 500 and freeSpace 120 give UsedSpace 380.
            UsedSpace = size - freeSpace;
        }
    }


    /// <summary>
    /// Container of scheduled tasks; only the Tasks collection is written to XML.
    /// </summary>
    public class FITasks : ISerializableObject
    {
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }
        [XmlIgnore]
        public string Line { get; set; }
        /// <summary>
        /// Serialized as a Tasks element holding one Task element per item; the
        /// ObservableCollection lets bound views see adds and removals.
        /// </summary>
        [XmlArray("Tasks"), XmlArrayItem("Task")]
        public ObservableCollection<FITask> Tasks { get; set; }
        [XmlIgnore]
        private string instancePath = "Scheduled Tasks";

        public FITasks()
        {
            Tasks = new ObservableCollection<FITask>();
        }
        public FITasks(string line)
        {
            Line = line;
            Tasks = new ObservableCollection<FITask>();

        }
    }

    public class FITask : ISerializableObject
    {
        [XmlIgnore]
        private string instancePath;
        private TaskType type;
        
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }
        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }
        [XmlIgnore]
        public string Line { get; set; }
        [XmlAttribute]
        public TaskType Type 
        { 
            get => type;
            set
            {
                type = value;
                // Any value other than CleanupDb, including an undefined enum value, maps to the
                // ManageFiles label.
                if (value == TaskType.CleanupDb)
                    InstancePath = "CleanupDb";
                else
                    InstancePath = "ManageFiles";
            } 
        }
        [XmlElement]
        public FIServer Location { get; set; }

        /// <summary>
        /// InstancePath stays null after this constructor until Type is assigned, because only the
        /// Type setter fills it.
        /// </summary>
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
            // Assigning through the property rather than the field makes the setter fill
            // InstancePath as well.
            Type = type;
            Location = location;
        }
    }

    /// <summary>
    /// Archive folder for a line on a host; Path follows Line unless Path is assigned after it.
    /// </summary>
    public class FIArchive : ISerializableObject
    {
        [XmlAttribute("Line", DataType = "string")]
        private string line;
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }
        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }
        [XmlAttribute("Line", DataType = "string")]
        public string Line 
        { 
            get => line;
            set
            {
                // An unchanged value returns early, so assigning the same line again keeps a Path
                // that was set directly.
                if (value == line) return;
                line = value;
                // For example, line L1 gives Path Archives\L1\ with a trailing backslash.
                Path = "Archives\\" + line + "\\";
            }
        }
        [XmlElement]
        public FIServer Location { get; set; }
        [XmlAttribute("Path", DataType = "string")]
        public string Path { get; set; }
        [XmlIgnore]
        private string instancePath = "Archives";
        public FIArchive()
        {
            // Fixed default folder, replaced as soon as Line is set to a different value.
            Path = "Archives\\QuavoriaData\\";
            Location = new FIServer();

        }
        public FIArchive(string line, FIServer location)
        {
            Name = line;
            Line = line;
            // Needed when line is null: the Line setter then returns early because the field is
            // already null, and Path would otherwise stay null.
            Path = "Archives\\" + line + "\\";
            Location = location;

        }

        public FIArchive(string name, string line, string path, FIServer location)
        {
            Name = name;
            // Line must be assigned before Path; reversing them would let the Line setter replace
            // the given path.
            Line = line;
            Location = location;
            Path = path;
        }
    }

    /// <summary>
    /// Collector service for a line on a host; Name defaults to a fixed service name that only the
    /// three-argument constructor can change.
    /// </summary>
    public class FICollector : ISerializableObject
    {
        [XmlIgnore]
        private string instancePath = "Collector Service";
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }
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
            Name = "Quavoria.Collector.Service.QuavoriaData";
            Line = line;
            Location = location;
        }
        public FICollector(string name, string line, FIServer location)
        {
            Name = name;
            Line = line;
            Location = location;
        }

    }

    /// <summary>
    /// SQL Server instance on a host plus its login settings; DataSource joins the host and
    /// instance names.
    /// </summary>
    public class FISqlServer : ISerializableObject
    {
        [XmlAttribute("Name", DataType = "string")]
        private string name;
        [XmlIgnore]
        private string dataSource;
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }
        [XmlAttribute("Name", DataType = "string")]
        public string Name
        {
            get => name;
            set
            {
                if (value == name) return;
                name = value;
            }
        }
        [XmlElement]
        public FIServer Location { get; set; }
        [XmlIgnore]
        public string DataSource
        {
            get
            {
                // An empty Name or the literal "default" means the default instance, so only the
                // host is used. For example, Location "SRV1" gives "SRV1", while Name "SQLEXPRESS"
                // gives "SRV1\SQLEXPRESS". Without a Location there is no data source.
                if (Location == null) return null;
                // The comparison with "default" is case-sensitive, so "Default" is treated as an
                // instance name.
                if (string.IsNullOrEmpty(Name) | Name == "default")
                    return Location.Name;
                // With a default Location whose Name is null, instance SQLEXPRESS yields
                // \SQLEXPRESS because null concatenates as empty.
                return Location.Name + "\\" + Name;
            }
            set
            {

                if (value == dataSource) return;
                dataSource = value;
            }
        }

        /// <summary>
        /// UserId and Password are written as the User and Password attributes; XmlSerializer
        /// leaves a null string attribute out.
        /// </summary>
        [XmlAttribute("User", DataType = "string")]
        public string UserId { get; set; }
        [XmlAttribute("Password", DataType = "string")]
        public string Password { get; set; }
        [XmlAttribute("IntegratedSecurity", DataType = "boolean")]
        public bool IntegratedSecurity { get; set; }
        [XmlIgnore]
        private string instancePath = "SQL Server";
        public FISqlServer()
        {
            Location = new FIServer();

        }

        /// <summary>
        /// userId and password default to null, so callers choosing integrated security can leave
        /// them off.
        /// </summary>
        public FISqlServer(string name, FIServer location, bool integratedSecurity, string userId = null, 
            string password = null)
        {
            Name = name;
            Location = location;
            IntegratedSecurity = integratedSecurity;
            UserId = userId;
            Password = password;
        }
    }

    /// <summary>
    /// Database on a SQL Server instance; only Name and the nested SqlServer element are
    /// serialized, so Line and InstancePath are lost on reload.
    /// </summary>
    public class FISqlDb : ISerializableObject
    {
        [XmlIgnore]
        public string InstancePath { get => instancePath; set => instancePath = value; }
        [XmlAttribute("Name", DataType = "string")]
        public string Name { get; set; }
        [XmlIgnore]
        public string Line { get; set; }
        [XmlElement]
        public FISqlServer SqlServer { get; set; }
        [XmlIgnore]
        private string instancePath = "Result Database";
        public FISqlDb()
        {
            // Gives an empty SqlServer so SqlServer.DataSource can be read after default
            // construction; its Location is itself an empty FIServer.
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
    }


}
