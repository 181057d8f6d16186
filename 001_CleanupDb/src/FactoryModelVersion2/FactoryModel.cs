/*
 * Holds the factory's lines as the root of the XML model and answers queries about them.
 * RestoreFromXML stores the file path in InstancePath before handing the instance to
 * ObjectSerializer. Initialize then pushes each line's name into its children and renames
 * locations flagged local to this machine. GetServer builds one shared server list and repoints
 * every location at it, while the task methods find a line by exact name and edit its collection.
 * The Check, Get and connection-string methods turn one line's settings into messages or strings,
 * and every method that walks Lines needs it non-null.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.SqlClient;
using System.Linq;
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion2
{
    public class FactoryModel : ISerializableObject, IFactoryModel
    {
        #region properties
        [XmlIgnore]
        public string InstancePath { get; set; }

        [XmlIgnore]
        public string Name { get; set; }

        /// <summary>
        /// The only serialized member: Name, InstancePath and Server are ignored, so a saved file
        /// holds just the lines.
        /// </summary>
        [XmlArray("Lines")]
        [XmlArrayItem("Line")]
        public ObservableCollection<FILine> Lines { get; set; }

        /// <summary>
        /// Filled by GetServer and null until that method runs.
        /// </summary>
        [XmlIgnore]
        public ObservableCollection<FIServer> Server { get; set; }
        #endregion

        #region constructors
        /// <summary>
        /// Leaves Lines null, so deserialization or assignment must fill it before any method that
        /// enumerates it.
        /// </summary>
        public FactoryModel()
        {
        }

        public FactoryModel(string path)
        {
            InstancePath = path;
        }

        public FactoryModel(string name, string path, ObservableCollection<FILine> lines)
        {
            InstancePath = path;
            Name = name;
            Lines = lines;
        }
        #endregion

        #region methods
        public void SaveToXML()
        {
            ObjectSerializer<FactoryModel>.Serialize(this);
        }

        /// <summary>
        /// The path is stored on this instance before the call, and the result is whatever
        /// Deserialize returns for it.
        /// </summary>
        public IFactoryModel RestoreFromXML(string filePath)
        {
            InstancePath = filePath;
            return ObjectSerializer<FactoryModel>.Deserialize(this);
        }

        /// <summary>
        /// Collects the result database of every line where it has a name. No duplicates are
        /// removed, so lines sharing one database object add it once per line.
        /// </summary>
        public List<FISqlDb> GetDatabases()
        {
            List<FISqlDb> result = new List<FISqlDb>();
            foreach (FILine line in Lines)
            {
                if (line.ResultDb != null && !string.IsNullOrEmpty(line.ResultDb.Name))
                    result.Add(line.ResultDb);
            }

            return result;
        }

        /// <summary>
        /// Removes duplicates by DataSource and keeps the first line's server object: two lines
        /// whose servers both give DataSource "SRV1\SQL" yield one entry.
        /// </summary>
        public List<FISqlServer> GetSqlServer()
        {
            List<FISqlServer> result = new List<FISqlServer>();
            foreach (FILine line in Lines)
            {
                if (line.ResultDb != null && line.ResultDb.SqlServer != null && !string.IsNullOrEmpty(line.ResultDb.SqlServer.DataSource))
                {
                    if (!result.Any(s => s.DataSource == line.ResultDb.SqlServer.DataSource))
                        result.Add(line.ResultDb.SqlServer);
                }
            }

            return result;
        }
        /// <summary>
        /// Runs two passes over all lines. The first collects one server object per distinct Name,
        /// and the first one seen wins. The second replaces each location with the list entry of
        /// the same name, so lines that named the same server end up sharing one object, and an
        /// edit to it shows everywhere. Archive, Collector and Tasks are dereferenced without
        /// checks and must be non-null. Running GetLocalServer first lets a location flagged local
        /// merge with one already named after this machine.
        /// </summary>
        public void GetServer()
        {
            Server = new ObservableCollection<FIServer>();
            // gets the listed servers
            foreach (FILine line in Lines)
            {
                if (line.Archive.Location != null && line.Archive.Location.Name != null)
                {
                    if (!Server.Any(n => n.Name == line.Archive.Location.Name))
                        Server.Add(line.Archive.Location);
                }

                if (line.Collector.Location != null && line.Collector.Location.Name != null)
                {
                    if (!Server.Any(n => n.Name == line.Collector.Location.Name))
                        Server.Add(line.Collector.Location);
                }

                // Unlike the other branches, this one does not test Location.Name, so a location
                // with a null name can enter the list, and later null-named locations match it.
                if (line.ResultDb != null && line.ResultDb.SqlServer != null && line.ResultDb.SqlServer.Location != null)
                {
                    if (!Server.Any(n => n.Name == line.ResultDb.SqlServer.Location.Name))
                        Server.Add(line.ResultDb.SqlServer.Location);
                }

                foreach (FITask task in line.Tasks.Tasks)
                {
                    if (task.Location != null && task.Location.Name != null)
                    {
                        if (!Server.Any(n => n.Name == task.Location.Name))
                            Server.Add(task.Location);
                    }
                }
            }

            // update the locations so that they reference the objects in the server list
            foreach (FILine line in Lines)
            {
                if (line.Archive.Location != null && line.Archive.Location.Name != null)
                {
                    // The first pass left names unique, so Single() finds exactly one match here.
                    if (Server.Any(n => n.Name == line.Archive.Location.Name))
                        line.Archive.Location = Server.Where(n => n.Name == line.Archive.Location.Name).Single();
                }

                if (line.Collector.Location != null && line.Collector.Location.Name != null)
                {
                    if (Server.Any(n => n.Name == line.Collector.Location.Name))
                        line.Collector.Location = Server.Where(n => n.Name == line.Collector.Location.Name).Single();
                }

                if (line.ResultDb != null && line.ResultDb.SqlServer != null && line.ResultDb.SqlServer.Location != null)
                {
                    if (Server.Any(n => n.Name == line.ResultDb.SqlServer.Location.Name))
                        line.ResultDb.SqlServer.Location = Server.Where(n => n.Name == line.ResultDb.SqlServer.Location.Name).Single();
                }

                foreach (FITask task in line.Tasks.Tasks)
                {
                    if (task.Location != null && task.Location.Name != null)
                    {
                        if (Server.Any(n => n.Name == task.Location.Name))
                            task.Location = Server.Where(n => n.Name == task.Location.Name).Single();
                    }
                }
            }
        }
        /// <summary>
        /// Each line passes its own Name, so its children take the name of the line that owns them.
        /// </summary>
        public void PropagateLineName()
        {
            foreach (FILine line in Lines)
            {
                line.PropagateLineName(line.Name);
            }
        }
        /// <summary>
        /// Replaces the name of every location flagged IsLocal with the running computer's name.
        /// The flag stays set, so a later call on another machine renames those locations again.
        /// </summary>
        public void GetLocalServer()
        {
            string local = Environment.MachineName;
            foreach (FILine line in Lines)
            {
                if (line.Archive.Location != null && line.Archive.Location.IsLocal) line.Archive.Location.Name = local;
                if (line.Collector.Location != null && line.Collector.Location.IsLocal) line.Collector.Location.Name = local;
                if (line.ResultDb != null && line.ResultDb.SqlServer != null && line.ResultDb.SqlServer.Location != null && line.ResultDb.SqlServer.Location.IsLocal) line.ResultDb.SqlServer.Location.Name = local;
                foreach (FITask task in line.Tasks.Tasks)
                {
                    if (task.Location != null && task.Location.IsLocal) task.Location.Name = local;
                }
            }
        }
        /// <summary>
        /// The line name must match exactly. Single() throws if no line has this name.
        /// </summary>
        public void RemoveScheduledTask(string lineName, string taskName)
        {
            // If two tasks share this name, Single() throws; if no task has it, the collection is
            // left as it was.
            FILine line = Lines.Where(n => n.Name == lineName).Single();

            if (line.Tasks.Tasks.Any(t => t.Name == taskName))
            {
                FITask task = line.Tasks.Tasks.Where(t => t.Name == taskName).Single();
                line.Tasks.Tasks.Remove(task);
            }
        }

        /// <summary>
        /// There is no duplicate check: adding an existing task name leaves two tasks with that
        /// name, after which RemoveScheduledTask and EditScheduledTask throw on it.
        /// </summary>
        public void AddScheduledTask(string lineName, string taskName, TaskType type, FIServer location)
        {
            // get the line
            FILine line = Lines.Where(n => n.Name == lineName).Single();
            
            // add new task
            FITask newTask = new FITask(taskName, lineName, type, location);
            line.Tasks.Tasks.Add(newTask);
        }

        /// <summary>
        /// The task is found by taskName, the same name the replacement gets, so only its type and
        /// location change, and nothing changes when no task has that name. The replacement is
        /// appended, so it moves to the end of the collection.
        /// </summary>
        public void EditScheduledTask(string lineName, string taskName, TaskType type, FIServer location)
        {
            // get the line
            FILine line = Lines.Where(n => n.Name == lineName).Single();

            // new task with new name
            FITask newTask = new FITask(taskName, lineName, type, location);

            if (line.Tasks.Tasks.Any(t => t.Name == taskName))
            {
                // remove
                FITask taskToBeRemoved = line.Tasks.Tasks.Where(t => t.Name == taskName).Single();
                line.Tasks.Tasks.Remove(taskToBeRemoved);

                // add new task
                line.Tasks.Tasks.Add(newTask);
            }
        }

        /// <summary>
        /// Groups every line's tasks under their location's name and skips tasks without a location
        /// name or a task name. Keys come back sorted: tasks A and C on "SRV1" and B on "SRV2" give
        /// SRV1 → [A, C] and SRV2 → [B], each list in line and task order.
        /// </summary>
        public SortedList<string, List<FITask>> SortTasksByServer()
        {
            SortedList<string, List<FITask>> result = new SortedList<string, List<FITask>>();

            foreach (FILine line in Lines)
            {
                foreach (FITask task in line.Tasks.Tasks)
                {
                    if (task.Location != null && !string.IsNullOrEmpty(task.Location.Name))
                    {
                        if (!string.IsNullOrEmpty(task.Name))
                        {
                            if (result.ContainsKey(task.Location.Name))
                                result[task.Location.Name].Add(task);
                            else
                                result.Add(task.Location.Name, new List<FITask> { task });
                        }
                    }
                }
            }
            return result;
        }
        public void Initialize()
        {
            PropagateLineName();
            GetLocalServer();
        }
        /// <summary>
        /// Returns an empty string when the line's collector has a name and a location, and a
        /// message otherwise. When several lines share this name, First() checks the earliest.
        /// </summary>
        public string CheckCollectorCompliance(string lineName)
        {
            if (Lines.Any(n => n.Name == lineName))
            {
                FILine line = Lines.Where(n => n.Name == lineName).First();
                FICollector collector = line.Collector;
               
                if (collector != null && !string.IsNullOrEmpty(collector.Name) && collector.Location != null) return "";
                else return "The collector service is not properly defined for line " + lineName;
            }
            else
                return "The FactoryData.xml does not contain a line with name " + lineName;
        }
        /// <summary>
        /// Checks the database name, then the data source, then the login, and returns the first
        /// failing message or an empty string. The login check applies only without integrated
        /// security: IntegratedSecurity false with UserId set and an empty Password fails it.
        /// </summary>
        public string CheckCompliance(string lineName)
        {
            if(Lines.Any(n => n.Name == lineName))
            {
                FILine line = Lines.Where(n => n.Name == lineName).First();
                FISqlDb db = line.ResultDb;
                FISqlServer sqlServer = db?.SqlServer;
                FICollector collector = line.Collector;

                if (db == null || string.IsNullOrEmpty(db.Name))
                {
                    return "The line's database is not defined.";
                }
                else if (sqlServer == null || string.IsNullOrEmpty(sqlServer.DataSource))
                {
                    return "The line's sql server data source is not defined.";
                }
                else if (sqlServer == null || (!sqlServer.IntegratedSecurity && (string.IsNullOrEmpty(sqlServer.Password) || string.IsNullOrEmpty(sqlServer.UserId))))
                {
                    return "The line's sql server login has no user/password defined.";
                }
                else
                    return "";
            }
            else
                return "The FactoryData.xml does not contain a line with name " + lineName;
        }
        /// <summary>
        /// Returns an empty string for an unknown line, a missing collector or a missing location;
        /// otherwise it returns the location's name, which may itself be null.
        /// </summary>
        public string GetCollectorLocation(string lineName)
        {
            if (Lines.Any(n => n.Name == lineName))
            {
                FILine line = Lines.Where(n => n.Name == lineName).First();
                FICollector collector = line.Collector;
                if (collector != null && collector.Location != null)
                {
                    FIServer server = collector.Location;                    
                    return server.Name;
                }
                return "";
            }
            return "";
        }
        /// <summary>
        /// Returns an empty string for an unknown line or a missing collector; otherwise it returns
        /// the collector's Name as stored, which can be null.
        /// </summary>
        public string GetCollectorName(string lineName)
        {
            if (Lines.Any(n => n.Name == lineName))
            {
                FILine line = Lines.Where(n => n.Name == lineName).First();
                FICollector collector = line.Collector;
                if (collector != null)
                {
                    return collector.Name;
                }
                return "";
            }
            return "";
        }
        /// <summary>
        /// Builds the string from the line's result database name and its server's data source,
        /// security mode and credentials. An unknown line, or a line without a database or server,
        /// gives the connection string of an unconfigured builder.
        /// </summary>
        public string GetDbConnectionString(string lineName)
        {
            SqlConnectionStringBuilder result = new SqlConnectionStringBuilder();

            if(Lines.Any(n => n.Name == lineName))
            {
                FILine line = Lines.Where(n => n.Name == lineName).First();
                FISqlDb db = line.ResultDb;
                FISqlServer sqlServer = db?.SqlServer;

                if(db != null & sqlServer != null)
                {
                    result.DataSource = sqlServer.DataSource;
                    result.InitialCatalog = db.Name;
                    result.IntegratedSecurity = sqlServer.IntegratedSecurity;
                    result.Password = sqlServer.Password;
                    result.UserID = sqlServer.UserId;
                }
            }
            return result.ConnectionString;
        }
        #endregion
    }
}
