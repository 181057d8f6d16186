/*
 * Backs a UI tab that manages three things: scheduled tasks, the backup and deletion entries of a
 * per-location ManageFiles settings file, and entries in one event log on chosen servers.
 * Scheduled tasks come from TaskObjectRepository as TaskObjectViewModel items. Saving and deleting
 * go through each item, and the repository's TaskRemoved event is what takes a saved task out of
 * AllTasks. ManageFiles builds a local or UNC folder from the selected task, restores
 * ManageFilesSettings from XML and mirrors its backup and delete lists into ArchiveTasks, which
 * the archive commands then edit and write back. The log and registration commands act only on
 * servers in SelectedServer whose CouldConnect is true.
 */
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Input;
using Microsoft.Win32.TaskScheduler;
using DbControl.DataAccess;
using DbControl.Model;
using DbControl.LangResource;

namespace DbControl.ViewModel
{
    /// <summary>
    /// ViewModel for the all schedule tasks object type.
    /// </summary>
    public class AllTaskObjectsViewModel : WorkspaceViewModel
    {
        #region Fields

        /// <summary>
        /// Source of scheduled tasks; its TaskRemoved event is subscribed in the constructor and
        /// unsubscribed in OnDispose.
        /// </summary>
        private TaskObjectRepository _taskObjectRepository;
        /// <summary>
        /// Each command field stays null until its property is first read, then holds the same
        /// RelayCommand for the life of the view model.
        /// </summary>
        private RelayCommand _createTaskCommand;
        private RelayCommand _saveTaskCommand;
        private RelayCommand _deleteTaskCommand;
        private RelayCommand _loadLogCommand;
        private RelayCommand _clearLogCommand;
        private RelayCommand _registerSourceCommand;
        // tile commands
        private RelayCommand _settingsCommand;
        private RelayCommand _createArchiveTaskCommand;
        private RelayCommand _saveArchiveTaskCommand;
        private RelayCommand _deleteArchiveTaskCommand;
        private RelayCommand _selectAllCommand;
        private RelayCommand _clearSelectionCommand;
        // collections or other objects
        private ObservableCollection<TaskObjectViewModel> allTasks;
        /// <summary>
        /// Created inline so the archive commands can read Count before any location has been
        /// loaded.
        /// </summary>
        private ObservableCollection<ArchiveTaskViewModel> archiveTasks = new ObservableCollection<ArchiveTaskViewModel>();
        private ArchiveTaskViewModel selectedArchiveTask;
        /// <summary>
        /// Null until the last step of the constructor; LoadLog and ClearEventViewerMessages call
        /// Clear on it, so they rely on that step having run.
        /// </summary>
        private ObservableCollection<MessageLog> messageList;
        /// <summary>
        /// The same instance is handed to every TaskObjectViewModel built here, and it backs the
        /// Lines and Server properties.
        /// </summary>
        private FactoryModel _factoryModel;
        private TaskObjectViewModel selectedModel;
        /// <summary>
        /// Null until ManageFiles restores it; the create and save archive paths both test it
        /// against null before touching it.
        /// </summary>
        private ManageFilesModel manageFilesSettings;
        /// <summary>
        /// Created inline and changed in place by SelectAll and ClearSelection, so the bound
        /// collection stays the same object unless the setter replaces it.
        /// </summary>
        private ObservableCollection<FIServer> selectedServer=new ObservableCollection<FIServer>();

        #endregion

        #region Properties
        /// <summary>
        /// Gets the available schedule tasks.
        /// </summary>
        public ObservableCollection<TaskObjectViewModel> AllTasks
        {
         // Null until CreateAllTasks assigns it in the constructor; in this class it is assigned
         // nowhere else.
         get { return allTasks; }
         set
         {
          allTasks = value;
          OnPropertyChanged("AllTasks");
         }
        }
        /// <summary>
        /// Gets or sets available archive tasks
        /// </summary>
        public ObservableCollection<ArchiveTaskViewModel> ArchiveTasks
        {
         get { return archiveTasks; }
         set
         {
          archiveTasks = value;
          OnPropertyChanged("ArchiveTasks"); 
         }
        }
        /// <summary>
        /// Gets or sets the currently selected archive task in ui.
        /// </summary>
        public ArchiveTaskViewModel SelectedArchiveTask
        {
         get { return selectedArchiveTask; }
         set
         {
          selectedArchiveTask = value;
          OnPropertyChanged("SelectedArchiveTask");
         }
        }
        /// <summary>
        /// Gets or sets localized event log info from fi eventlogs
        /// </summary>
        public ObservableCollection<MessageLog> MessageList
        {
         get { return messageList; }
         set
         {
          messageList = value;
          OnPropertyChanged("MessageList");
         }
        }
        /// <summary>
        /// Gets or sets factory model which get populated by UpdateDb task. 
        /// </summary>
        public FactoryModel factoryModel
        {
         get { return _factoryModel; }
         set
         {
          _factoryModel = value;
          OnPropertyChanged("factoryModel");
         }
        }
        /// <summary>
        /// Gets or sets currently selected schedule task
        /// </summary>
        public TaskObjectViewModel SelectedModel
        {
         get { return selectedModel; }
         set
         {
          selectedModel = value;
          OnPropertyChanged("SelectedModel");
         }
        }
        /// <summary>
        /// Gets or sets settings used by ManageFiles task
        /// </summary>
        public ManageFilesModel ManageFilesSettings
        {
         get { return manageFilesSettings; }
         set
         {
          // Skips the notification when the same reference is assigned again; ManageFiles assigns
          // twice in a row and each new reference raises it.
          if (value == manageFilesSettings) return;
          manageFilesSettings = value;
          OnPropertyChanged("ManageFilesSettings");
         }
        }
        /// <summary>
        /// Gets or sets currently selected server from datagrid in ui
        /// </summary>
        public ObservableCollection<FIServer> SelectedServer
        {
         get { return selectedServer; }
         set
         {
          selectedServer = value;
          OnPropertyChanged("SelectedServer");
         }
        }
        
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor of TaskObject View
        /// </summary>
        /// <param name="taskObjectRepository">a TaskObject repo </param>
        public AllTaskObjectsViewModel(TaskObjectRepository taskObjectRepository, FactoryModel factoryMod)
        {
            // Only the repository is checked; factoryMod is stored as given.
            if (taskObjectRepository == null)
                throw new ArgumentNullException("taskObjectRepository");
            
            // The tab title comes from the localized resource and is refreshed later by
            // UpdateLanguage.
            DisplayName = LangResource.LangResource.STasksTab;

            _taskObjectRepository = taskObjectRepository;
            // This handler is what takes a deleted saved task out of AllTasks; it is detached
            // again in OnDispose.
            _taskObjectRepository.TaskRemoved += OnTaskRemovedFromRepository;

            // Must be set before CreateAllTasks, which passes _factoryModel into every
            // TaskObjectViewModel it builds.
            factoryModel = factoryMod;
            // load schedule tasks
            CreateAllTasks();
            // MessageList exists only from here on; the log commands clear and fill this instance
            // in place.
            MessageList = new ObservableCollection<MessageLog>();

        }
        
        // Create the initial schedule task view models.
        private void CreateAllTasks()
        {
            // Wraps each repository task in a view model that shares the same repository and
            // factory model; ToList runs the projection once, so the collection holds fixed
            // instances.
            var all = _taskObjectRepository.GetTasks()
                                .Select(x=>new TaskObjectViewModel(x,_taskObjectRepository,_factoryModel))
                                .ToList();

            // The collection is replaced through the setter so the binding is notified; with no
            // tasks, SelectedModel stays null and SaveTask shows its selection message.
            AllTasks = new ObservableCollection<TaskObjectViewModel>(all);
            
            // set the selected task upon initial view load.
            if (AllTasks.Count != 0)
                SelectedModel = AllTasks.First();
        }
        #endregion

        #region Commands
        /// <summary>
        /// Clears the event log on every reachable selected server.
        /// </summary>
        public ICommand ClearLogCommand
        {
            get
            {
                if (_clearLogCommand == null)
                {
                    _clearLogCommand = new RelayCommand(param => ClearLog());
                }
                return _clearLogCommand;
            }
        }
        /// <summary>
        /// Reads the event log of every reachable selected server into MessageList.
        /// </summary>
        public ICommand LoadLogCommand
        {
            get
            {
                if (_loadLogCommand == null)
                {
                    _loadLogCommand = new RelayCommand(param => LoadLog());
                }
                return _loadLogCommand;
            }
        }
        public ICommand CreateTaskCommand
        {
            get
            {
                if (_createTaskCommand == null)
                {
                    _createTaskCommand = new RelayCommand(param => CreateTask());
                }
                return _createTaskCommand;
            }
        }
        /// <summary>
        /// Gets the command to save user changes.
        /// </summary>
        public ICommand SaveTaskCommand
        {
            get
            {
                if (_saveTaskCommand == null)
                {
                    _saveTaskCommand = new RelayCommand(param => SaveTask());
                }
                return _saveTaskCommand;
            }
        }
        public ICommand DeleteTaskCommand
        {
            get
            {
                if (_deleteTaskCommand == null)
                {
                    _deleteTaskCommand = new RelayCommand(param => DeleteTask());
                }
                return _deleteTaskCommand;
            }
        }
        public ICommand RegisterSourceCommand
        {
            get
            {
                if (_registerSourceCommand == null)
                {
                    _registerSourceCommand = new RelayCommand(param => RegisterEventSources());
                }
                return _registerSourceCommand;
            }
        }
        public ICommand SettingsCommand
        {
            get
            {
                if (_settingsCommand == null)
                {
                    // The settings tile loads the archive settings for the selected task through
                    // ManageFiles.
                    _settingsCommand = new RelayCommand(param => ManageFiles());
                }
                return _settingsCommand;
            }
        }
        public ICommand CreateArchiveTaskCommand
        {
            get
            {
                if (_createArchiveTaskCommand == null)
                {
                    // Disabled until ManageFiles has restored a settings file, since new archive
                    // tasks are added to ManageFilesSettings when saved.
                    _createArchiveTaskCommand = new RelayCommand(param => CreateArchiveTask(),param=>ManageFilesSettings != null);
                }
                return _createArchiveTaskCommand;
            }
        }
        public ICommand SaveArchiveTaskCommand
        {
            get
            {
                if (_saveArchiveTaskCommand == null)
                {
                    // Enabled only while every archive task passes its own CanSave; for example,
                    // three tasks with one invalid keep it disabled.
                    _saveArchiveTaskCommand = new RelayCommand(param => SaveArchiveTask(), param => CanSave);
                }
                return _saveArchiveTaskCommand;
            }
        }
        public ICommand DeleteArchiveTaskCommand
        {
            get
            {
                if (_deleteArchiveTaskCommand == null)
                {
                    // Enabled whenever the archive list is non-empty, whichever row is selected.
                    _deleteArchiveTaskCommand = new RelayCommand(param => DeleteArchiveTask(),param=>IsEnabled);
                }
                return _deleteArchiveTaskCommand;
            }
        }
        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    _selectAllCommand = new RelayCommand(param => SelectAll());
                }
                return _selectAllCommand;
            }
        }
        public ICommand ClearSelectionCommand
        {
            get
            {
                if (_clearSelectionCommand == null)
                {
                    _clearSelectionCommand = new RelayCommand(param => ClearSelection());
                }
                return _clearSelectionCommand;
            }
        }
        /// <summary>
        /// Raises PropertyChanged for DisplayName after storing the value in the base class, so
        /// reassignments from the constructor and UpdateLanguage reach the tab header binding.
        /// </summary>
        public override string DisplayName
        {
         get { return base.DisplayName; }
         protected set
         {
          base.DisplayName = value;
          OnPropertyChanged("DisplayName");
         }
        }
        /// <summary>
        /// Returns a new copy on every read, so adding or removing items on the returned collection
        /// never changes the factory model's list.
        /// </summary>
        public ObservableCollection<FILine> Lines {get { return new ObservableCollection<FILine>(_factoryModel.Lines); }}
        /// <summary>
        /// Unlike Lines, this is the factory model's own collection; SelectAll reads it to find
        /// connectable servers.
        /// </summary>
        public ObservableCollection<FIServer> Server {get { return _factoryModel.Server; }}
        #endregion

        #region Methods
        /// <summary>
        /// Updates the localized display name after a language change.
        /// </summary>
        public override void UpdateLanguage()
        {
            // Re-reads the resource so the header follows the current language; the setter raises
            // the change.
            DisplayName = LangResource.LangResource.STasksTab;
        }
   
        /// <summary>
        /// Adds every server whose CouldConnect is true to SelectedServer unless one with the same
        /// Name is already there, so repeated calls add no duplicates. For example, with servers A
        /// (reachable), B (not) and C (reachable) and A already selected, only C is added. The
        /// change is raised once per reachable server rather than once per call.
        /// </summary>
        private void SelectAll()
        {
            if (Server.Any(c => c.CouldConnect))
            {
                foreach (FIServer server in Server.Where(c => c.CouldConnect))
                {
                    if (!SelectedServer.Any(n => n.Name == server.Name))
                    {
                     SelectedServer.Add(server);
                    }
                    OnPropertyChanged("SelectedServer");
                }
            }
        }
        private void ClearSelection()
        {
            // Clears in place and notifies only when something was selected.
            if (SelectedServer.Count != 0)
            {
             SelectedServer.Clear();
             OnPropertyChanged("SelectedServer");
            }
        }
        /// <summary>
        /// Without a selected task nothing happens; with no Location an info message is shown; any
        /// exception while building the path or restoring the settings shows the load failure with
        /// the exception text.
        /// </summary>
        private void ManageFiles()
        {
            if (SelectedModel != null)
            {
             try
             {
              var startUpFolder = "";
              if (SelectedModel.Location!=null)
              {
               // A remote location drops the drive part of ManageFilesStartupPath and prefixes the
               // server name as a UNC root: with path D:\Data, name SRV1 and ArcArgs \A the folder
               // is \\SRV1\Data\A. If the path has no colon, IndexOf gives -1 and the whole path
               // is kept.
               if (!SelectedModel.Location.IsLocal)
               {
                  // get unc path to file. remote share set as $ showing H$: which needs to be : instead for WPF to read
                  startUpFolder = "\\\\"+SelectedModel.Location.Name + App.Settings.ManageFilesStartupPath.Substring(App.Settings.ManageFilesStartupPath.IndexOf(':') + 1) + SelectedModel.ArcArgs;
               }
               else
               {
                 // A local location uses the configured path as it is with ArcArgs appended
                 // directly, so any separator must already be in one of the two strings.
                 startUpFolder = App.Settings.ManageFilesStartupPath + SelectedModel.ArcArgs;
               }
               // The first instance only carries the folder so that RestoreFromXML can be called
               // on it; its result replaces it, and InstancePath is then set on that result
               // explicitly.
               ManageFilesSettings = new ManageFilesModel(startUpFolder);
               ManageFilesSettings = ManageFilesSettings.RestoreFromXML();
               ManageFilesSettings.InstancePath = startUpFolder;
               
               // The list is rebuilt from scratch, backups first and then deletions, so unsaved
               // archive tasks from an earlier location are dropped.
               if(ArchiveTasks.Count!=0)
                ArchiveTasks.Clear();

               foreach (var backup in ManageFilesSettings.BackupTasks)
               {
                ArchiveTasks.Add(new ArchiveTaskViewModel(backup));
               }
               foreach (var delete in ManageFilesSettings.DeleteTasks)
               {
                ArchiveTasks.Add(new ArchiveTaskViewModel(delete));
               }
               // The first entry is selected; with no entries, SelectedArchiveTask keeps whatever
               // value it had before.
               if(ArchiveTasks.Count!=0)
                SelectedArchiveTask = ArchiveTasks.First();
               string tip = LangResource.LangResource.MsgSTasksManageFilesLoadSuccess;
               UiMessage.Display(tip, "", UiMessage.eType.Info);
              }
              else
               UiMessage.Display(LangResource.LangResource.MsgSTasksManageFilesLoadFailServer, "", UiMessage.eType.Info);
             }
             catch (Exception ex)
             {
              string top =
               LangResource.LangResource.MsgSTasksManageFilesLoadFail + LangResource.LangResource.AppMsgDetails;
              UiMessage.Display(top, ex.Message, UiMessage.eType.Error);
             }
            }
        }
        /// <summary>
        /// For each reachable selected server, registers two event sources in the same custom log.
        /// Each registration sits in its own try, so a failure on the first still lets the second
        /// be attempted. An existing source is reported rather than created again. If servers are
        /// selected but none can connect, nothing is shown at all.
        /// </summary>
        private void RegisterEventSources()
        {
         if (SelectedServer.Count != 0)
         {
          foreach (FIServer server in SelectedServer.Where(c=>c.CouldConnect))
          {
           // manageFiles Logging
           string upDbLogName = "Quavoria.ManageFiles";
           // cleanupDb Logging
           string manageFilesLogName = "Quavoria.CleanupDb";
           try
           {
            // SourceExists and CreateEventSource both take the server name, so both the check and
            // the registration run against that remote machine.
            if (!EventLog.SourceExists(upDbLogName, server.Name))
            {
             // Both sources are registered under the same "Quavoria" log, which is the log that
             // LoadEventViewerMessages and ClearEventViewerMessages open by name.
             EventLog.CreateEventSource(upDbLogName, "Quavoria", server.Name);
             string info = LangResource.LangResource.STasksMsgRegisterSuccess + server.Name +
                                "/" + upDbLogName;
             UiMessage.Display(info, "", UiMessage.eType.Info);
            }
            else
            {
             string info =
              LangResource.LangResource.STasksMsgRegisterExists + server.Name + "/" +
              upDbLogName;
             UiMessage.Display(info, "", UiMessage.eType.Info);

            }
           }

           catch (Exception ex)
           {
            string info = LangResource.LangResource.STasksMsgRegisterFail + server.Name + "/" +
                             upDbLogName + LangResource.LangResource.AppMsgDetails;
            UiMessage.Display(info, ex.Message, UiMessage.eType.Info);
           }
          
           try
           {
            // The same check-then-create for the second source; its outcome is reported separately
            // for each server.
            if (!EventLog.SourceExists(manageFilesLogName, server.Name))
            {
             EventLog.CreateEventSource(manageFilesLogName, "Quavoria", server.Name);
             string info = LangResource.LangResource.STasksMsgRegisterSuccess + server.Name +
                                "/" + manageFilesLogName;
             UiMessage.Display(info, "", UiMessage.eType.Info);
            }
            else
            {

             string info =
              LangResource.LangResource.STasksMsgRegisterExists + server.Name + "/" +
              manageFilesLogName;
             UiMessage.Display(info, "", UiMessage.eType.Info);
            }
           }

           catch (Exception ex)
           {
            string info = LangResource.LangResource.STasksMsgRegisterFail + server.Name + "/" +
                             manageFilesLogName + LangResource.LangResource.AppMsgDetails;
            UiMessage.Display(info, ex.Message, UiMessage.eType.Error);
           }
          } // end inner foreach
         }
         else
         {
          UiMessage.Display(LangResource.LangResource.STasksMsgSelectedServers,"", UiMessage.eType.Info);
         }
        } 
        /// <summary>
        /// Entries from all servers are gathered into one list, each tagged with its server name by
        /// LoadEventViewerMessages; with nothing selected, an info message is shown instead.
        /// </summary>
        private void LoadLog()
        {
         if (SelectedServer.Count!=0)
         {
          // clear first before loading
          MessageList.Clear();
          // MessageList was just emptied, so only this load's entries are collected; servers that
          // cannot connect are skipped without a message.
          foreach (FIServer server in SelectedServer.Where(c=>c.CouldConnect))
          {
            LoadEventViewerMessages(server.Name);
          }
          
          // Replaces the list with a copy sorted newest first, so entries from different servers
          // interleave by time. For example, entries at 10:00 and 12:00 from A and at 11:00 from B
          // show as 12:00, 11:00, 10:00. Assigning through the setter raises the change.
          MessageList = new ObservableCollection<MessageLog>(MessageList.OrderByDescending(d => d.Date));
         }
         else
         {

          UiMessage.Display(LangResource.LangResource.STasksMsgSelectedServers, "", UiMessage.eType.Info);
         }
        }
        /// <summary>
        /// With nothing selected, a failure message is shown instead of clearing anything.
        /// </summary>
        private void ClearLog()
        {
         if (SelectedServer.Count != 0)
         {
          foreach (FIServer server in SelectedServer.Where(c => c.CouldConnect))
          {
           ClearEventViewerMessages(server.Name);
          }
         }
         else
         {
          UiMessage.Display(LangResource.LangResource.STasksMsgClearLogFail, "", UiMessage.eType.Info);
         }
        }
        /// <summary>
        /// Opens the log by name on the given server and clears it only when it has entries.
        /// MessageList is emptied only in that case, so clearing an already empty log leaves the
        /// displayed entries in place.
        /// </summary>
        private void ClearEventViewerMessages(string serverName)
        {
         try
         {
          var log = new System.Diagnostics.EventLog("Quavoria", serverName);
          string sLogName = log.LogDisplayName;
          if (log.Entries.Count != 0)
          {
           log.Clear();
           
           // also clear filter
           MessageList.Clear();
          }
         
         }
         catch (Exception ex)
         {
          // A failure is reported for this server only, and the loop in ClearLog continues with
          // the next server.
          string fail = LangResource.LangResource.STasksMsgClearEventFail + serverName + " ";
          UiMessage.Display(fail,fail+ex.Message, UiMessage.eType.Error);
         }
        }
        /// <summary>
        /// Appends one MessageLog per entry of the shared log on the given server, tagged with that
        /// server name; it never clears MessageList, which is left to LoadLog.
        /// </summary>
        private void LoadEventViewerMessages(string serverName )
        {
         try
         {
          using (var log = new System.Diagnostics.EventLog("Quavoria", serverName))
          {
           string sLogName = log.LogDisplayName;
           EventLogEntryCollection logEntryCollection = log.Entries;
          
           foreach (EventLogEntry logEntry in logEntryCollection)
           {
            // Line breaks become spaces so each entry fits on one row: a\n\nb and a\nb both become
            // a b.
            string message = Regex.Replace(logEntry.Message, @"\n\n?|\n", " ");
            var messageLog = new MessageLog(serverName, logEntry.Source, logEntry.TimeGenerated,logEntry.EntryType.ToString(), message);
            MessageList.Add(messageLog);
           }
          }
         }
         catch (InvalidOperationException)
         {
            // This exception type gets the not-exists text; any other exception shows the
            // load-failure text with the exception message. Entries added before a failure stay in
            // MessageList.
            string desc = LangResource.LangResource.STasksMsgEventNotExist + serverName;
          UiMessage.Display(desc, desc, UiMessage.eType.Error);
         }
         catch (Exception ex)
         {
          string desc =LangResource.LangResource.STasksMsgEventLoadFail + serverName;
          UiMessage.Display(desc, desc +": "+ ex.Message, UiMessage.eType.Error);
         }
        }

        /// <summary>
        /// Checks in order: a task must be selected, it must pass CanSave (otherwise its Errors
        /// text becomes the warning detail), and a new task's name must not already exist in the
        /// repository.
        /// </summary>
        private void SaveTask()
        {
         if (SelectedModel != null)
         {
          if (SelectedModel.CanSave)
          {
           if(SelectedModel.IsNewTask)
           {
            // The duplicate-name check runs only for new tasks; a saved task goes straight to
            // SaveTask(false) without it.
            if (!_taskObjectRepository.ContainsTaskByName(SelectedModel.Name))
             SelectedModel.SaveTask(true);
            else
             UiMessage.Display(LangResource.LangResource.STasksMsgExists,"",UiMessage.eType.Info);
           }
           else if(!SelectedModel.IsNewTask)
           {
            SelectedModel.SaveTask(false);
           }
          }
          else
          {
           string top=LangResource.LangResource.STasksMsgSaveFail;
           UiMessage.Display(top, SelectedModel.Errors, UiMessage.eType.Warning);
          }
          
         }
         else
         {
          UiMessage.Display(LangResource.LangResource.STasksMsgSelect, "", UiMessage.eType.Info);
          
         }
        }
        /// <summary>
        /// Adds a blank view model marked new and selects it, so SaveTask treats it as new and
        /// OnTaskRemovedFromRepository never removes it by name.
        /// </summary>
        private void CreateTask()
        {
            var taskObjectVm = new TaskObjectViewModel(_taskObjectRepository,_factoryModel);
            taskObjectVm.IsNewTask = true;
            AllTasks.Add(taskObjectVm);
            SelectedModel = taskObjectVm;
        }
        /// <summary>
        /// AllTasks is not changed here; the row leaves the list when the repository raises
        /// TaskRemoved and OnTaskRemovedFromRepository handles it. With nothing selected, nothing
        /// happens.
        /// </summary>
        private void DeleteTask()
        {
            if (SelectedModel != null)
                SelectedModel.DeleteTask();
        }

        /// <summary>
        /// Removes the selected entry from whichever settings list holds it, writes the XML, and
        /// only then removes the row, so if saving throws the row stays visible and the failure
        /// message is shown. With no selected archive task, reading its fields throws and the same
        /// failure message appears.
        /// </summary>
        public void DeleteArchiveTask()
        {
            
            try
            {
                // delete from manage files instance
             if (SelectedArchiveTask._deleteTask!=null)
             {
              ManageFilesSettings.DeleteTasks.Remove(SelectedArchiveTask._deleteTask);
             }
             if (SelectedArchiveTask._backupTask!=null)
             {
              ManageFilesSettings.BackupTasks.Remove(SelectedArchiveTask._backupTask);
             }
                ManageFilesSettings.SaveToXML();
                // delete from viewmodel ui
                ArchiveTasks.Remove(SelectedArchiveTask);
                
                UiMessage.Display(LangResource.LangResource.ATasksRemoveSuccess, "", UiMessage.eType.Info);
            }
            catch (Exception ex)
            {
                string top= LangResource.LangResource.ATasksRemoveFail + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(top, ex.Message, UiMessage.eType.Error);
            }
        }
        /// <summary>
        /// Adds a blank entry marked new and selects it; only SaveArchiveTask writes it into
        /// ManageFilesSettings.
        /// </summary>
        public void CreateArchiveTask()
        {
         ArchiveTaskViewModel archiveTaskViewModel = new ArchiveTaskViewModel();
         archiveTaskViewModel.IsNewTask = true;
         ArchiveTasks.Add(archiveTaskViewModel);
         SelectedArchiveTask = archiveTaskViewModel;
        }
        /// <summary>
        /// Moves every new archive task that passes CanSave into BackupTasks or DeleteTasks
        /// according to its ArcType and marks it saved, then writes the XML once. Tasks that fail
        /// stay marked new and report their Errors, yet the file is still written and the overall
        /// success message still shows. With no loaded settings, nothing happens.
        /// </summary>
        public void SaveArchiveTask()
        {
            // save all tasks
         if (ManageFilesSettings != null)
         {
          
            // check if new task or not
          foreach (ArchiveTaskViewModel ui in ArchiveTasks.Where(n=>n.IsNewTask == true))
          {
           // check if true
           if(ui.CanSave)
           {
            if (ui.ArcType == ArchiveType.Backup)
             ManageFilesSettings.BackupTasks.Add(ui._backupTask);
            if (ui.ArcType == ArchiveType.Deletion)
             ManageFilesSettings.DeleteTasks.Add(ui._deleteTask);
            // Clearing IsNewTask keeps a later save from adding this task to the settings lists a
            // second time.
            ui.IsNewTask = false;
            UiMessage.Display(LangResource.LangResource.ATasksAddSuccess, "", UiMessage.eType.Info);
           }
           else
           {
            string top = LangResource.LangResource.ATasksAddFail + LangResource.LangResource.AppMsgDetails;
            UiMessage.Display(top, ui.Errors, UiMessage.eType.Warning);
           }
          }
          // Written once after the loop, so entries already in the lists are saved alongside the
          // newly added ones.
          ManageFilesSettings.SaveToXML();
          UiMessage.Display(LangResource.LangResource.ATasksSaveSuccess,"",UiMessage.eType.Info);
         }
        }
        /// <summary>
        /// Enables delete only when the archive list has entries; create needs a loaded location.
        /// </summary>
        private bool IsEnabled
        {
         get
         {
          if (ArchiveTasks.Count == 0)
           return false;
          else
           return true;
         }
        }
        /// <summary>
        /// False for an empty list and false if any single task fails its own CanSave; it gates
        /// SaveArchiveTaskCommand.
        /// </summary>
        private bool CanSave
        {
         get
         {
          if (ArchiveTasks.Count == 0)
          {
           return false;
          }
          else
          {
           if (ArchiveTasks.Any(c => c.CanSave == false))
            return false;
           else
           return true;
          }
         }
        }
        #endregion
        #region Overrides
        /// <summary>
        /// Used for disposing object
        /// </summary>
        protected override void OnDispose()
        {
            // Task view models are disposed before the list is cleared, and the handler is
            // detached so the repository's event no longer references this view model.
            foreach (var task in AllTasks)
                task.Dispose();
            AllTasks.Clear();
            _taskObjectRepository.TaskRemoved -= OnTaskRemovedFromRepository;
            ArchiveTasks.Clear();
        }
        /// <summary>
        /// Used for when task was removed from repository object.
        /// </summary>
        /// <param name="sender">sender</param>
        /// <param name="e">object</param>
        void OnTaskRemovedFromRepository(Object sender, TaskRemovedEventArgs e)
        {
            // check if given name exists in the view model
           
            // An unsaved new task may share the removed name, so only a saved one is removed.
            if (AllTasks.Any(n=>n.Name == e.RemovedTask.Name && !n.IsNewTask))
            {
             //clean up
             var taskVm = AllTasks.Where(n => n.Name == e.RemovedTask.Name && !n.IsNewTask).Single();
             // The Single call just before this throws if two saved tasks share the removed name;
             // otherwise the one match is dropped from the bound list.
             AllTasks.Remove(taskVm);

            }
        }
        #endregion
    }
}
