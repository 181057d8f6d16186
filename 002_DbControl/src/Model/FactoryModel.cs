/*
 * Holds the factory configuration as a list of lines and runs the operations over it: XML save and
 * restore through ObjectSerializer, a consistency report, database and SQL server lookups, and
 * scheduled-task edits. GetLocalServer replaces local server names with the machine name.
 * GetServer then builds Server from the distinct names and repoints every archive, collector, SQL
 * server and task location to the shared instance. SortTasksByServer looks servers up in that
 * list, so GetServer must run before it. Several methods reach into each line's Archive,
 * Collector, ResultDb and Tasks without null checks, so those parts are expected to exist.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Windows;
using System.Xml.Serialization;
using System.ServiceProcess;
using System.Collections.ObjectModel;
using System.Management;
using System.Data.SqlClient;


namespace DbControl.Model
{
    public class FactoryModel : ISerializableObject
    {

        /// <summary>
        /// The path where the Factory Instance data will be.
        /// </summary>

        [XmlIgnore]

        public string InstancePath { get; set; }

          /// <summary>
        /// The name of the Model
        /// </summary>
        /// 
        [XmlIgnore]

        public String Name { get; set; }

        /// <summary>
        /// The list of Lines.
        /// </summary>
        [XmlArray("Lines")]
        [XmlArrayItem("Line")]

        public ObservableCollection<FILine> Lines { get; set; }

        /// <summary>
        /// The list of found Servers after propagating the lines.
        /// </summary>

        [XmlIgnore]
         
        public ObservableCollection<FIServer> Server { get; set; }

        /// <summary>
        /// Server starts empty and is filled only by GetServer; it is not serialized.
        /// </summary>
        public FactoryModel()
        {
            Lines = new ObservableCollection<FILine>();
            Server = new ObservableCollection<FIServer>();
        }

        /// <summary>
        /// Used when only the storage path is known. Name stays null, and it is not read from XML
        /// either.
        /// </summary>
        public FactoryModel(string path)
        {
            InstancePath = path;
            Lines = new ObservableCollection<FILine>();
            Server = new ObservableCollection<FIServer>();
        }

        /// <summary>
        /// Takes the caller's collection as is and leaves Server null, so GetServer has to run
        /// before anything reads Server.
        /// </summary>
        public FactoryModel(string name, string path, ObservableCollection<FILine> lines)
        {
            InstancePath = path;
            Name = name;
            Lines = lines;
        }



        /// <summary>
        /// In this method, the model serialize own contents to an XML file.
        /// </summary>
        /// 
        public void SaveToXML()
        {
            // Writing goes through ObjectSerializer; members marked XmlIgnore, such as
            // InstancePath, Name and Server, are excluded from the XML mapping.
            ObjectSerializer<FactoryModel>.Serialize(this);
        }

        /// <summary>
        /// In this method, the model deserialize own contents from an XML file.
        /// </summary>

        public FactoryModel RestoreFromXML()
        {
            // Returns whatever ObjectSerializer produces for this instance; the result is not
            // assigned to any member here.
            return ObjectSerializer<FactoryModel>.Deserialize(this);
        }



        /// <summary>
        /// In this methos, the model check its own elements to verify if all elements are present.
        /// </summary>
        /// 
        public void CheckElements()
        {
            // With no lines, only the empty-model message is shown and no part is checked.
            if (Lines.Count != 0)
            {
                // msg holds the latest finding. It stays empty only if nothing was reported, which
                // decides the compliance message at the end.
                string msg = "";
                foreach (FILine line in Lines)
                {
                    //Check the lineArchive
                    if(line.Archive != null)
                    {
                        // Each finding is shown at once as an Info message naming the line and the
                        // part, so one run can raise many messages.
                        if (String.IsNullOrEmpty(line.Archive.Path))
                        {
                            msg = LangResource.LangResource.FacModeMsgPathMissing + line.Name + "/" + LangResource.LangResource.FacModArchive;
                            UiMessage.Display(msg, msg, UiMessage.eType.Info);
                        }
                        // A missing Location and a Location without a name get different messages;
                        // the same pattern repeats for the collector, the SQL server and the
                        // tasks.
                        if(line.Archive.Location != null)
                        {
                            if (String.IsNullOrEmpty(line.Archive.Location.Name))
                            {
                                msg = LangResource.LangResource.FacModeMsgLocationMissing + line.Name + "/" + LangResource.LangResource.FacModArchive;
                                UiMessage.Display(msg, msg, UiMessage.eType.Info);
                            }
                        }
                        else
                        {
                            msg = LangResource.LangResource.FacModeMsgLocationNull + line.Name + "/" + LangResource.LangResource.FacModArchive;
                            UiMessage.Display(msg, msg, UiMessage.eType.Info);
                        }

                    }
                    else
                    {
                        // A null Archive skips its inner checks, but the collector, result
                        // database and tasks of the same line are still checked.
                        msg = LangResource.LangResource.FacModeMsgElementNull + line.Name + "/" + LangResource.LangResource.FacModArchive;
                        UiMessage.Display(msg, msg, UiMessage.eType.Info);
                    }
                    //Check the lineCollector
                    if (line.Collector != null)
                    {
                        // For the collector, the check is on its service Name. The default
                        // constructors fill this with a fixed value, so the check only fires when
                        // a name was cleared or read empty.
                        if (String.IsNullOrEmpty(line.Collector.Name))
                        {
                            msg = LangResource.LangResource.FacModeMsgNameMissing + line.Name + "/" + LangResource.LangResource.FacModCollector;
                            UiMessage.Display(msg, msg, UiMessage.eType.Info);
                        }
                        if(line.Collector.Location != null)
                        {
                            if (String.IsNullOrEmpty(line.Collector.Location.Name))
                            {
                                msg = LangResource.LangResource.FacModeMsgLocationMissing + line.Name + "/" + LangResource.LangResource.FacModCollector;
                                UiMessage.Display(msg, msg, UiMessage.eType.Info);
                            }
                        }
                        else
                        {
                            msg = LangResource.LangResource.FacModeMsgLocationNull + line.Name + "/" + LangResource.LangResource.FacModCollector;
                            UiMessage.Display(msg, msg, UiMessage.eType.Info);
                        }

                    }
                    else
                    {
                        msg = LangResource.LangResource.FacModeMsgElementNull + line.Name + "/" + LangResource.LangResource.FacModCollector;
                        UiMessage.Display(msg, msg, UiMessage.eType.Info);
                    }
                    //Check the LineResultDB
                    if(line.ResultDb != null)
                    {
                        // The database name is checked before its server; an empty name still lets
                        // the server checks run.
                        if (String.IsNullOrEmpty(line.ResultDb.Name))
                        {
                            msg = LangResource.LangResource.FacModeMsgNameMissing + line.Name + "/" + LangResource.LangResource.FacModResultDb;
                            UiMessage.Display(msg, msg, UiMessage.eType.Info);
                        }
                        if(line.ResultDb.SqlServer != null)
                        {
                            // Data source problems name the database rather than the SQL server
                            // part: line L1 and database D1 give the message text followed by
                            // L1/D1.
                            if (String.IsNullOrEmpty(line.ResultDb.SqlServer.DataSource))
                            {
                                msg = LangResource.LangResource.FacModeMsgDataSourceMissing + line.Name + "/" + line.ResultDb.Name;
                                UiMessage.Display(msg, msg, UiMessage.eType.Info);
                            }
                            // User and password are required only when integrated security is off.
                            if (!line.ResultDb.SqlServer.IntegratedSecurity)
                            {
                                if (String.IsNullOrEmpty(line.ResultDb.SqlServer.UserId))
                                {
                                    msg = LangResource.LangResource.FacModeMsgUserMissing + line.Name + "/" + line.ResultDb.Name;
                                    UiMessage.Display(msg, msg, UiMessage.eType.Info);
                                }
                                if (String.IsNullOrEmpty(line.ResultDb.SqlServer.Password))
                                {
                                    msg = LangResource.LangResource.FacModeMsgPasswordMissing + line.Name + "/" + line.ResultDb.Name;
                                    UiMessage.Display(msg, msg, UiMessage.eType.Info);
                                }
                            }
                            // The SQL server's own Location is checked after its credentials, so
                            // one SQL server can add up to four messages for a line.
                            if(line.ResultDb.SqlServer.Location != null)
                            {
                                if (String.IsNullOrEmpty(line.ResultDb.SqlServer.Location.Name))
                                {
                                    msg = LangResource.LangResource.FacModeMsgLocationMissing + line.Name + "/" + LangResource.LangResource.FacModSqlServer;
                                    UiMessage.Display(msg, msg, UiMessage.eType.Info);
                                }
                            }
                            else
                            {
                                msg = LangResource.LangResource.FacModeMsgLocationNull + line.Name + "/" + LangResource.LangResource.FacModSqlServer;
                                UiMessage.Display(msg, msg, UiMessage.eType.Info);
                            }

                        }
                        else
                        {
                            // A null SqlServer is reported under the SQL server label, not the
                            // result database label.
                            msg = LangResource.LangResource.FacModeMsgElementNull + line.Name + "/" + LangResource.LangResource.FacModSqlServer;
                            UiMessage.Display(msg, msg, UiMessage.eType.Info);
                        }
                    }
                    else
                    {
                        msg = LangResource.LangResource.FacModeMsgElementNull + line.Name + "/" + LangResource.LangResource.FacModResultDb;
                        UiMessage.Display(msg, msg, UiMessage.eType.Info);
                    }
                    //Check the LineTasks
                    if(line.Tasks != null)
                    {
                        // Each task is checked on its own; a line with an empty task list yields
                        // no task messages.
                        foreach (FITask task in line.Tasks.Tasks)
                        {
                            if (String.IsNullOrEmpty(task.Name))
                            {
                                msg = LangResource.LangResource.FacModeMsgNameMissing + line.Name + "/" + LangResource.LangResource.FacModTask;
                                UiMessage.Display(msg, msg, UiMessage.eType.Info);
                            }
                            if(task.Location != null)
                            {
                                if (String.IsNullOrEmpty(task.Location.Name))
                                {
                                    msg = LangResource.LangResource.FacModeMsgLocationMissing + line.Name + "/" + LangResource.LangResource.FacModTask;
                                    UiMessage.Display(msg, msg, UiMessage.eType.Info);
                                }
                            }
                            else
                            {
                                msg = LangResource.LangResource.FacModeMsgLocationNull + line.Name + "/" + LangResource.LangResource.FacModTask;
                                UiMessage.Display(msg, msg, UiMessage.eType.Info);
                            }
                        }
                    }
                    else
                    {
                        msg = LangResource.LangResource.FacModeMsgElementNull + line.Name + "/" + LangResource.LangResource.FacModTasks;
                        UiMessage.Display(msg, msg, UiMessage.eType.Info);
                    }
                }
                // Reaching here with msg still empty means no line produced a finding, so the
                // compliance message is shown with an empty detail text.
                if(String.IsNullOrEmpty(msg))
                    UiMessage.Display(LangResource.LangResource.FacModeMsgCompliant, "", UiMessage.eType.Info);

            }
            else
                UiMessage.Display(LangResource.LangResource.FacModeMsgEmpty, LangResource.LangResource.FacModeMsgEmpty, UiMessage.eType.Info);
            


        }

  

        /// <summary>
        /// This method returns a list of FISqlDb that are found at the lines results.
        /// </summary>
        /// <returns></returns>

        public List<FISqlDb> GetDatabases()
        {
            // Keeps line order. Lines without a ResultDb, or with an unnamed one, are reported and
            // left out. The same database objects held by the lines are returned.
            List<FISqlDb> sqlDbs = new List<FISqlDb>();
            foreach (FILine l in this.Lines)
            {
                if(l.ResultDb != null)
                {
                    if (!String.IsNullOrEmpty(l.ResultDb.Name))
                        sqlDbs.Add(l.ResultDb);
                    else
                    {
                        string msg = LangResource.LangResource.FacModeMsgResultDbNameMissing + " " + l.Name;
                        UiMessage.Display(msg, msg, UiMessage.eType.Info);
                    }
                       
                }
                
                else
                {
                    // A null ResultDb is reported with the line name appended after a space.
                    string msg = LangResource.LangResource.FacModeMsgResultDbNull + " " +l.Name;
                    UiMessage.Display(msg, msg, UiMessage.eType.Info);
                }
                   
            }
            return sqlDbs;
        }

        /// <summary>
        /// This method returns a list of sqlServers that are found at the lines db results.
        /// </summary>
        /// <returns></returns>

        public List<FISqlServer> GetSqlServer()
        {
            List<FISqlServer> listSqlServers = new List<FISqlServer>();
            foreach(FILine line in this.Lines)
            {
                // Unlike GetDatabases, this dereferences ResultDb without a check; only servers
                // with a data source are considered.
                if(line.ResultDb.SqlServer != null && !String.IsNullOrEmpty(line.ResultDb.SqlServer.DataSource))
                {
                    // Deduplicates by DataSource, with the first line winning: lines whose servers
                    // have data sources "A", "B", "A" give two entries, the first "A" object and
                    // the "B" object.
                    if(!listSqlServers.Any(s=>s.DataSource == line.ResultDb.SqlServer.DataSource))
                        listSqlServers.Add(line.ResultDb.SqlServer);
                }
            }

            // Returns the same FISqlServer objects held by the lines, so changes to them affect
            // the model.
            return listSqlServers;
            
        }


        /// <summary>
        /// This method get a list of servers that are mentioned at the model and stores at the Server list.
        /// </summary>
        public void GetServer()
        {
            //Clears the list of servers
            this.Server = new ObservableCollection<FIServer>();
            //For each line:
            foreach(FILine line in this.Lines)
            {
                //If the archive.Server is not null, not empty and not found in the serverList:
                if (line.Archive.Location != null && !String.IsNullOrEmpty(line.Archive.Location.Name)
                    && !Server.Any(n => n.Name == line.Archive.Location.Name))
                    Server.Add(line.Archive.Location);


                //If the collector.Server is not null, not empty and not found in the serverList.
                if (line.Collector.Location != null && !String.IsNullOrEmpty(line.Collector.Location.Name)
                    && !Server.Any(n => n.Name == line.Collector.Location.Name))
                    Server.Add(line.Collector.Location);


                //If the ResultDB.Server is not null, not empty and not found in the serverList.
                if (line.ResultDb.SqlServer != null && line.ResultDb.SqlServer.Location != null && !String.IsNullOrEmpty(line.ResultDb.SqlServer.Location.Name)
                    && !Server.Any(n => n.Name == line.ResultDb.SqlServer.Location.Name))
                    Server.Add(line.ResultDb.SqlServer.Location);

                // Uses the same test as for the other parts: the first location seen for a name
                // becomes the shared entry, and later objects with that name are left out.
                foreach (FITask task in line.Tasks.Tasks)
                {
                    //If the task.Server is not null, not empty and not found in the serverList.
                    if (task.Location != null && !String.IsNullOrEmpty(task.Location.Name)
                    && !Server.Any(n => n.Name == task.Location.Name))
                        Server.Add(task.Location);
                }
            }


            //Updates the elements with the correct server
            foreach (FILine line in this.Lines)
            {
                //If the archive.Server is not null, not empty and found in the serverList:
                if (line.Archive.Location != null && !String.IsNullOrEmpty(line.Archive.Location.Name)
                    && Server.Any(n => n.Name == line.Archive.Location.Name))
                    line.Archive.Location = Server.Where(n => n.Name == line.Archive.Location.Name).Single();


                //If the collector.Server is not null, not empty and found in the serverList.
                if (line.Collector.Location != null && !String.IsNullOrEmpty(line.Collector.Location.Name)
                    && Server.Any(n => n.Name == line.Collector.Location.Name))
                    line.Collector.Location = Server.Where(n => n.Name == line.Collector.Location.Name).Single();


                //If the ResultDB.Server is not null, not empty and found in the serverList.
                if (line.ResultDb.SqlServer != null && line.ResultDb.SqlServer.Location != null && !String.IsNullOrEmpty(line.ResultDb.SqlServer.Location.Name)
                    && Server.Any(n => n.Name == line.ResultDb.SqlServer.Location.Name))
                    line.ResultDb.SqlServer.Location = Server.Where(n => n.Name == line.ResultDb.SqlServer.Location.Name).Single();


                // In this second pass, each location is swapped for the Server entry with its
                // name, so objects loaded separately for one server become one instance. Single
                // finds exactly one match because the first pass added each name once. For
                // example, an archive and a task both on SRV1 end up sharing the archive's object,
                // and state such as CouldConnect set on it shows for both.
                foreach (FITask task in line.Tasks.Tasks)
                {
                    //If the task.Server is not null, not empty and found in the serverList.
                    if (task.Location != null && !String.IsNullOrEmpty(task.Location.Name)
                    && Server.Any(n => n.Name == task.Location.Name))
                        task.Location = Server.Where(n => n.Name == task.Location.Name).Single();
                }

            }



        }


        /// <summary>
        /// Line is not read from XML for collectors, task lists and tasks, so calling this after
        /// loading restores it from each line's Name.
        /// </summary>
        public void PropagateLineName()
        {
          foreach(FILine l in Lines )
            {
                l.PropagateLineName(l.Name);
            }

        }

        /// <summary>
        /// This method will change for the correct machine name if the server is defined as local.
        /// </summary>
        public void GetLocalServer()
        {
            // Only the Name of locations flagged IsLocal changes; the FIServer objects are kept.
            // Running this before GetServer lets those names merge with entries already named
            // after this machine.
            string localServerName = System.Environment.MachineName;
            foreach (FILine l in this.Lines)
            {
                if (l.Archive.Location!=null && l.Archive.Location.IsLocal)
                    l.Archive.Location.Name = localServerName; ;


                if (l.Collector.Location != null && l.Collector.Location.IsLocal)
                    l.Collector.Location.Name = localServerName;


                // The SQL server location sits one level deeper, so both SqlServer and its
                // Location are checked before IsLocal.
                if (l.ResultDb.SqlServer != null && l.ResultDb.SqlServer.Location != null &&  l.ResultDb.SqlServer.Location.IsLocal)
                    l.ResultDb.SqlServer.Location.Name = localServerName;


                // Each task location is checked separately, since a task may sit on a different
                // server than the line's other parts.
                foreach (FITask task in l.Tasks.Tasks)
                {
                    if (task.Location != null && task.Location.IsLocal)
                        task.Location.Name = localServerName;
                }


            }
        }

        /// <summary>
        /// This method removes a specficic Scheduled Task from the list. The connection 
        /// should be alreay done.
        /// </summary>
        /// <param name="lineName"></param>
        /// <param name="taskName"></param>
        public void RemoveScheduledTask(string lineName, string taskName)
        {
            // Does nothing when the line name or the task name is not found; Single throws if two
            // lines or two tasks share the name.
            if(this.Lines.Any(n=>n.Name == lineName))
            {
                FILine line = Lines.Where(n => n.Name == lineName).Single();
                if(line.Tasks.Tasks.Any(t=>t.Name == taskName))
                {
                    FITask task = line.Tasks.Tasks.Where(t => t.Name == taskName).Single();
                    line.Tasks.Tasks.Remove(task);
                }
            }

            
        }

        /// <summary>
        /// This method adds a specific Scheduled Task to the list. The connection should
        /// be already done.
        /// </summary>
        /// <param name="lineName"></param>
        /// <param name="taskName"></param>
        /// <param name="type"></param>
        /// <param name="location"></param>
        public void AddScheduledTask(string lineName, string taskName, TaskType type, FIServer location)
        {
            // Unknown line names are ignored. A task with the same name is removed and the new one
            // appended, so a replaced task moves to the end of the collection.
            if(this.Lines.Any(n=>n.Name == lineName))
            {
                FILine line = Lines.Where(n => n.Name == lineName).Single();
                // The task's Line is set from lineName here, and its Type setter fills
                // InstancePath.
                FITask newTask = new FITask(taskName,lineName,type,location);
                //Verifies if the task is already added
                if (line.Tasks.Tasks.Any(n => n.Name == newTask.Name))
                {
                    // Single throws if the line already holds two tasks with this name.
                    FITask oldTask = line.Tasks.Tasks.Where(n => n.Name == newTask.Name).Single();
                    line.Tasks.Tasks.Remove(oldTask);
                    line.Tasks.Tasks.Add(newTask);
                }
                else
                    line.Tasks.Tasks.Add(newTask);
            }
        }

        /// <summary>
        /// This method edits a specific Scheduled Task at a specific line
        /// </summary>
        /// <param name="lineName"></param>
        /// <param name="taskName"></param>
        /// <param name="type"></param>
        /// <param name="location"></param>
        public void EditScheduledTask(string lineName, string taskName, TaskType type, FIServer location)
        {
            // Unlike AddScheduledTask, this adds nothing when taskName is not already in the line.
            // The match is by name, so the name itself cannot be changed here.
            if (this.Lines.Any(n => n.Name == lineName))
            {
                FILine line = Lines.Where(n => n.Name == lineName).Single();
                FITask newTask = new FITask(taskName, lineName, type, location);
                //Verifies if the task is already added
                if (line.Tasks.Tasks.Any(n => n.Name == taskName))
                {
                    FITask oldTask = line.Tasks.Tasks.Where(n => n.Name == newTask.Name).Single();
                    line.Tasks.Tasks.Remove(oldTask);
                    // As in AddScheduledTask, the replacement goes to the end of the collection
                    // rather than to the old position.
                    line.Tasks.Tasks.Add(newTask);
                }
               
            }
        }
  
      


        /// <summary>
        /// Groups tasks by server name. SortedList keeps the keys in order, so tasks on servers B,
        /// A, B give A with one task, then B with two, each list in line and task order.
        /// </summary>
        public SortedList<string, List<FITask>> SortTasksByServer()
        {
            SortedList<string, List<FITask>> ret = new SortedList<string, List<FITask>>();
            foreach(FILine line in this.Lines)
            {
                foreach (FITask task in line.Tasks.Tasks)
                {
                    // Tasks without a named location, or without a name, are skipped.
                    if(task.Location != null && !String.IsNullOrEmpty(task.Location.Name))
                    {
                        if(!String.IsNullOrEmpty(task.Name))
                        {
                            // Single needs exactly one Server entry with that name, which
                            // GetServer provides. Tasks on servers whose CouldConnect is false are
                            // left out.
                            if(Server.Where(n=>n.Name == task.Location.Name).Single().CouldConnect)
                            {
                                // The first task for a server creates its list; later ones are
                                // appended in encounter order.
                                if (ret.ContainsKey(task.Location.Name))
                                    ret[task.Location.Name].Add(task);
                                else
                                    ret.Add(task.Location.Name, new List<FITask>() { task });
                            }
                           
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Resets InstancePath for each line and its archive, collector, result database and task
        /// list. Individual tasks keep the path their Type set, and the model's own InstancePath is
        /// not touched.
        /// </summary>
        public void UpdateInstancePath()
        {
            foreach (FILine l in Lines)
            {
                // Each call dereferences the part directly, so a line read without Archive,
                // Collector, ResultDb or Tasks throws here.
                l.Archive.UpdateInstancePath();
                l.Collector.UpdateInstancePath();
                l.ResultDb.UpdateInstancePath();
                l.UpdateInstancePath();
                l.Tasks.UpdateInstancePath();
            }
        }
    }
}
