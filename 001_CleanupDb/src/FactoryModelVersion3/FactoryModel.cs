/*
 * Root of the version-3 factory XML, holding lists of SQL servers, servers, databases and lines
 * plus a Version attribute. RestoreFromXML loads it from a path through ObjectSerializer.
 * Initialize first renames the local server to this machine, then links the objects by matching
 * names: SQL servers to servers, databases to SQL servers and to lines, and archives, collectors
 * and tasks to servers. The lookups used by the cleanup take a line name and use the first line
 * with exactly that name. They report a missing line as a message or an empty string instead of
 * throwing.
 */
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Xml.Serialization;

namespace CleanupDb.FactoryModelVersion3
{
    public class FactoryModel : ISerializableObject, IFactoryModel
    {
        /// <summary>
        /// Not serialized; ObjectSerializer uses it as the file path for both reading and writing.
        /// </summary>
        [XmlIgnore]
        public string InstancePath { get; set; }
        [XmlIgnore]
        public string Name { get; set; }

        [XmlArray("SqlServers")]
        [XmlArrayItem("SqlServer")]
        public ObservableCollection<FISqlServerV3> SqlServers { get; set; }
        [XmlArray("Servers")]
        [XmlArrayItem("Server")]
        public ObservableCollection<FIServerV3> Servers { get; set; }
        [XmlArray("Databases")]
        [XmlArrayItem("Database")]
        public ObservableCollection<FISqlDbV3> Databases { get; set; }
        [XmlArray("Lines")]
        [XmlArrayItem("Line")]
        public ObservableCollection<FILineV3> Lines { get; set; }

        /// <summary>
        /// Written as the root element's Version attribute; ExecuteCleanup picks this model when
        /// the file contains that word.
        /// </summary>
        [XmlAttribute()]
        public string Version { get; set; }

        public FactoryModel()
        {
        }

        public FactoryModel(string path)
        {
            this.InstancePath = path;
        }

        public FactoryModel(string name, string path, ObservableCollection<FILineV3> lines)
        {
            this.InstancePath = path;
            this.Name = name;
            this.Lines = lines;
        }

        /// <summary>
        /// Writes to InstancePath; ObjectSerializer swallows any error, so a failed save is silent.
        /// </summary>
        public void SaveToXML()
        {
            ObjectSerializer<FactoryModel>.Serialize(this);
        }

        /// <summary>
        /// The path must be set first because ObjectSerializer takes the file name from
        /// InstancePath. The result is a new instance, and this one keeps only the path. A missing
        /// file makes ObjectSerializer save and return an empty model, and an unreadable one yields
        /// a new model whose collections are null.
        /// </summary>
        public IFactoryModel RestoreFromXML(string filePath)
        {
            this.InstancePath = filePath;
            return ObjectSerializer<FactoryModel>.Deserialize(this);
        }

        /// <summary>
        /// One entry for each line whose result database has a name; lines sharing a database give
        /// duplicate entries.
        /// </summary>
        public List<FISqlDbV3> GetDatabases()
        {
            List<FISqlDbV3> FISqlDbV3 = new List<FISqlDbV3>();
            foreach (var line in this.Lines)
            {
                if (line.ResultDb != null && !string.IsNullOrEmpty(line.ResultDb.Name))
                    FISqlDbV3.Add(line.ResultDb);
            }
            return FISqlDbV3;
        }

        /// <summary>
        ///   Get all data sources configured in Lines
        /// </summary>
        /// <returns></returns>
        public List<FISqlServerV3> GetSqlServer()
        {
            List<FISqlServerV3> SqlServerCollection = new List<FISqlServerV3>();

            foreach (var line in this.Lines)
            {
                if (line.ResultDb != null && line.ResultDb.SqlServer != null && !string.IsNullOrEmpty(line.ResultDb.SqlServer.DataSource))
                {
                    /// check if the datasource already exists in the list
                    if (!SqlServerCollection.Any(s => s.DataSource == line.ResultDb.SqlServer.DataSource))
                        SqlServerCollection.Add(line.ResultDb.SqlServer);
                }
            }
            return SqlServerCollection;
        }

        /// <summary>
        ///  Adjust Line names to the defined line name within each line
        /// </summary>
        public void PropagateLineName()
        {
            foreach (var line in this.Lines)
            {
                line.PropagateLineName(line.Name);
            }
        }

        /// <summary>
        ///  Replace the local server name in configuration with Environment.MachineName
        /// </summary>
        public void GetLocalServer()
        {
            // Machine name is not defined at design time
            string curMachine = System.Environment.MachineName;
            string currentMachine = "";
            // Check if there is a server with the local key
            if (this.Servers.Any(i => i.IsLocal == true))
            {
                ///set all references to the old name with the new machine name
                foreach (var server in this.Servers)
                {
                    if (server.IsLocal)
                    {
                        currentMachine = server.Name;
                        if (currentMachine != curMachine)
                            server.Name = curMachine;
                    }
                }
                if (!string.IsNullOrEmpty(curMachine))
                {
                    // Nothing else changes when the configured name already equals the machine
                    // name.
                    if (currentMachine != curMachine)
                    {

                        foreach (var item in this.SqlServers)
                        {
                            if (item.ServerLocation == currentMachine)
                                item.ServerLocation = curMachine;
                        }

                        foreach (var item in this.Databases)
                        {
                            if (item.DataSource != null && item.DataSource.Contains(currentMachine))
                                item.DataSource = item.DataSource.Replace(currentMachine, curMachine);
                        }

                        foreach (var line in this.Lines)
                        {
                            if (line.Archive != null && line.Archive.ServerLocation == currentMachine)
                                line.Archive.ServerLocation = curMachine;

                            if (line.Collector != null && line.Collector.ServerLocation == currentMachine)
                                line.Collector.ServerLocation = curMachine;

                            if (line.ResultDb != null && line.ResultDb.DataSource != null && line.ResultDb.DataSource.Contains(currentMachine))
                                line.ResultDb.DataSource = line.ResultDb.DataSource.Replace(currentMachine, curMachine);

                            // Each line's Tasks and its task list must be non-null here.
                            foreach (var task in line.Tasks.Tasks)
                            {
                                if (task.ServerLocation == currentMachine)
                                    task.ServerLocation = curMachine;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        ///   Resolve the references between servers, databases, lines and tasks
        /// </summary>
        public void PropagateList2Model()
        {
            // Local renaming runs first, so the name matching below already sees the current
            // machine name.
            GetLocalServer();
            foreach (var item in this.Lines)
            {
                // Spaces are removed from the line name and the file at InstancePath is rewritten
                // at once, so loading for a cleanup can change the factory XML; a line name passed
                // with spaces no longer matches afterwards.
                if (item.Name.Contains(" "))
                {
                    item.Name = item.Name.Replace(" ", "");
                    this.SaveToXML();
                }
                item.PropagateLineName(item.Name);
            }

            /// add References for FISqlServers
            foreach (var sqlSever in this.SqlServers)
            {
                // The first server with that name is linked; without a match, Location keeps its
                // value.
                if (this.Servers.Any(i => i.Name == sqlSever.ServerLocation))
                    sqlSever.Location = this.Servers.Where(i => i.Name == sqlSever.ServerLocation).First();
            }

            /// add references for FISqlDatabases
            foreach (var database in this.Databases)
            {
                if (this.SqlServers.Any(i => i.DataSource == database.DataSource))
                    database.SqlServer = this.SqlServers.Where(i => i.DataSource == database.DataSource).First();
            }

            /// add references for FILines result databases
            foreach (var database in this.Databases)
            {
                foreach (var line in this.Lines)
                {
                    // A database whose Line equals the line's name becomes its ResultDb, replacing
                    // the one read with the line; when several match, the last one in Databases
                    // wins.
                    if (line.Name == database.Line) line.ResultDb = database;
                }
            }

            /// add references for archives, collectors, databases
            foreach (var line in this.Lines)
            {
                // Archives, collectors and tasks keep their Location when no server matches their
                // ServerLocation; CheckCollectorCompliance then reports the collector as not
                // properly defined.
                if (line.Archive != null)
                {
                    if (this.Servers.Any(i => i.Name == line.Archive.ServerLocation))
                        line.Archive.Location = this.Servers.Where(i => i.Name == line.Archive.ServerLocation).First();
                }

                if (line.Collector != null)
                {
                    if (this.Servers.Any(i => i.Name == line.Collector.ServerLocation))
                        line.Collector.Location = this.Servers.Where(i => i.Name == line.Collector.ServerLocation).First();
                }

                foreach (var task in line.Tasks.Tasks)
                {
                    if (task != null)
                    {
                        if (this.Servers.Any(i => i.Name == task.ServerLocation))
                            task.Location = this.Servers.Where(i => i.Name == task.ServerLocation).First();
                    }
                }
            }
        }

        public void RemoveScheduledTask(string lineName, string taskName)
        {
            // The line name must match exactly. Single() throws when no line has this name.
            var line = Lines.Where(n => n.Name == lineName).Single();
            if (line.Tasks.Tasks.Any(t => t.Name == taskName))
            {
                // Single throws if two tasks on the line share this name.
                var task = line.Tasks.Tasks.Where(t => t.Name == taskName).Single();
                line.Tasks.Tasks.Remove(task);
            }
        }

        /// <summary>
        /// There is no duplicate check, so a task with an existing name is added again, after which
        /// RemoveScheduledTask and EditScheduledTask throw for that name.
        /// </summary>
        public void AddScheduledTask(string lineName, string taskName, TaskType type,FIServerV3 location )
        {
            var line = Lines.Where(n => n.Name == lineName).Single();
            FITaskV3 newTask = new FITaskV3(taskName, lineName, type, location);
            line.Tasks.Tasks.Add(newTask);
        }

        /// <summary>
        ///   Edit the scheduled task if it exists
        /// </summary>
        /// <param name="lineName"></param>
        /// <param name="taskName"></param>
        /// <param name="type"></param>
        /// <param name="location"></param>
        public void EditScheduledTask(string lineName, string taskName, TaskType type, FIServerV3 location)
        {
            var line = Lines.Where(n => n.Name == lineName).Single();
            FITaskV3 newTask = new FITaskV3(taskName, lineName, type, location);
            // The replacement goes to the end of the list rather than to the old position; a name
            // that is not present leaves the list unchanged.
            if (line.Tasks.Tasks.Any(t => t.Name == taskName))
            {
                var task = line.Tasks.Tasks.Where(t => t.Name == taskName).Single();
                line.Tasks.Tasks.Remove(task);
                line.Tasks.Tasks.Add(newTask);
            }
        }
        /// <summary>
        /// Groups named tasks by the name of their resolved server, with keys ordered by the
        /// default string comparer. Tasks without a resolved server or without a name are left out,
        /// and each list keeps line order and then task order.
        /// </summary>
        public SortedList<string, List<FITaskV3>> SortTasksByServer()
        {
            var tasksList = new SortedList<string, List<FITaskV3>>();

            foreach (var item in this.Lines)
            {
                foreach (var task in item.Tasks.Tasks)
                {
                    if (task.Location != null && !string.IsNullOrEmpty(task.Location.Name))
                    {
                        if (!string.IsNullOrEmpty(task.Name))
                        {
                            if (tasksList.ContainsKey(task.Location.Name))
                                tasksList[task.Location.Name].Add(task);
                            else
                                tasksList.Add(task.Location.Name, new List<FITaskV3>() { task });
                        }
                    }
                }
            }
            return tasksList;
        }

        /// <summary>
        /// Must run after RestoreFromXML and before any lookup below, since those lookups rely on
        /// the links it sets.
        /// </summary>
        public void Initialize()
        {
            this.PropagateList2Model();
        }

        /// <summary>
        /// An empty result means the collector has a name and a resolved Location, which requires
        /// its ServerLocation to match a server's Name.
        /// </summary>
        public string CheckCollectorCompliance(string lineName)
        {
            if (this.Lines.Any(n => n.Name == lineName))
            {
                var line = this.Lines.Where(n => n.Name == lineName).First();
                var collector = line.Collector;
                if (collector != null && !string.IsNullOrEmpty(collector.Name) && collector.Location != null)
                    return "";

                return "The collector service is not properly defined for line " + lineName;
            }
            return "The FactoryData.xml does not contain a line with name " + lineName;
        }
        /// <summary>
        /// Returns the first failing rule as text, checked in this order: database name, SQL server
        /// data source, then user and password unless IntegratedSecurity is set. Example:
        /// IntegratedSecurity false with an empty Password returns the login message.
        /// </summary>
        public string CheckCompliance(string lineName)
        {

            if (this.Lines.Any(n => n.Name == lineName))
            {
                var line = this.Lines.Where(n => n.Name == lineName).First();
                var db = line.ResultDb;
                var sqlServer = db?.SqlServer;
                var collector = line.Collector;
                if (db == null || string.IsNullOrEmpty(db.Name))
                {
                    return "The line's database is not defined.";
                }
                if (sqlServer == null || string.IsNullOrEmpty(sqlServer.DataSource))
                {
                    return "The line's sql server data source is not defined.";
                }
                if (sqlServer == null || !sqlServer.IntegratedSecurity && (string.IsNullOrEmpty(sqlServer.Password) ||
                      string.IsNullOrEmpty(sqlServer.UserId)))
                {
                    return "The line's sql server login has no user/password defined.";
                }

                return "";
            }
            return "The FactoryData.xml does not contain a line with name " + lineName;
        }

        /// <summary>
        /// Returns the linked server's Name, which after GetLocalServer is the current machine name
        /// for a local collector; an unresolved collector gives an empty string.
        /// </summary>
        public string GetCollectorLocation(string lineName)
        {
            if (this.Lines.Any(n => n.Name == lineName))
            {
                var line = this.Lines.Where(n => n.Name == lineName).First();
                var collector = line.Collector;
                if (collector != null && collector.Location != null)
                {
                    return collector.Location.Name;
                }
                return "";
            }
            return "";

        }

        /// <summary>
        /// Returns an empty string for a missing line or collector; otherwise the collector's Name
        /// is returned as it is.
        /// </summary>
        public string GetCollectorName(string lineName)
        {
            if (this.Lines.Any(n => n.Name == lineName))
            {
                var line = this.Lines.Where(n => n.Name == lineName).First();
                var collector = line.Collector;
                if (collector != null)
                {
                    return collector.Name;
                }
                return "";
            }
            return "";
        }
        /// <summary>
        /// Takes the data source and credentials from the line's SQL server and the catalog from
        /// its database name; when the line, database or server is missing, the builder stays empty
        /// and an empty string is returned.
        /// </summary>
        public string GetDbConnectionString(string lineName)
        {
            System.Data.SqlClient.SqlConnectionStringBuilder sb = new System.Data.SqlClient.SqlConnectionStringBuilder();
            if (this.Lines.Any(n => n.Name == lineName))
            {
                var line = this.Lines.Where(n => n.Name == lineName).First();
                var db = line.ResultDb;
                var sqlServer = db?.SqlServer;
                if (db != null && sqlServer != null)
                {
                    sb.DataSource = sqlServer.DataSource;
                    sb.InitialCatalog = db.Name;
                    sb.IntegratedSecurity = sqlServer.IntegratedSecurity;
                    sb.Password = sqlServer.Password;
                    sb.UserID = sqlServer.UserId;
                }
            }
            return sb.ConnectionString;
        }
    }
}
