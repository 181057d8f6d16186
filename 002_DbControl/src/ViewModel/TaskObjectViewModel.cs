/*
 * Edits one Windows Task Scheduler task that runs either the CleanupDb tool through cmd or the
 * ManageFiles tool for a production line. It keeps three stores in step: the scheduler on the
 * server chosen as Location, the shared TaskObjectRepository, and the FactoryModel, which is saved
 * to XML. For an existing task, LoadTaskInfo fills the fields by parsing the Type and Line entries
 * of the task description and the action arguments. A new task starts at the current time as a
 * daily CleanupDb task. SaveTask either registers a fresh definition or rewrites the existing one;
 * DeleteTask removes the task from all three stores. Validation runs through IDataErrorInfo and
 * IsValid, which also fills Errors.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using Microsoft.Win32.TaskScheduler;
using DbControl.DataAccess;
using System.IO;
using System.Linq;
using DbControl.Model;

namespace DbControl.ViewModel
{
    /// <summary>
    /// ViewModel for each scheduled task object.
    /// </summary>
    public class TaskObjectViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        /// <summary>
        /// Set for an existing task. The new-task constructor leaves it null until SaveTask
        /// registers a task and stores it through TaskObject.
        /// </summary>
        private Microsoft.Win32.TaskScheduler.Task _taskObject;
        /// <summary>
        /// Shared task list. It is used for the duplicate-name check on new tasks and updated on
        /// save and delete.
        /// </summary>
        private readonly TaskObjectRepository _taskObjectRepository;
        /// <summary>
        /// Not checked for null. LoadTaskInfo needs it to look up lines, and save and delete need
        /// it to keep the XML record of scheduled tasks.
        /// </summary>
        private DbControl.Model.FactoryModel _factoryModel;

        #region TaskObject

        public Microsoft.Win32.TaskScheduler.Task TaskObject
        {
            get { return _taskObject; }
            set
            {
                // There is no equality check, so every assignment raises TaskObject, even with the
                // same instance.
                _taskObject = value;
                base.OnPropertyChanged("TaskObject");
            }
        }

        /// <summary>
        /// Constructor for an existing scheduled task
        /// </summary>
        /// <param name="taskObject"></param>
        /// <param name="taskObjectRepository"></param>
        /// <param name="factoryModel"></param>
        public TaskObjectViewModel(Microsoft.Win32.TaskScheduler.Task taskObject, TaskObjectRepository taskObjectRepository, FactoryModel factoryModel)
        {
            if (taskObject == null)
                throw new ArgumentNullException("taskObject");
            if (taskObjectRepository == null)
                throw new ArgumentNullException("taskObjectRepository");

            _taskObject = taskObject;
            _taskObjectRepository = taskObjectRepository;
            _factoryModel = factoryModel;
            // Runs last, after both dependencies are stored, because it reads lines from the
            // factory model. Its failures are shown as a message, not thrown, so construction
            // still completes.
            LoadTaskInfo();
        }

        /// <summary>
        /// Constructor for a new scheduled task
        /// </summary>
        /// <param name="taskObjectRepository"></param>
        /// <param name="factoryModel"></param>
        public TaskObjectViewModel(TaskObjectRepository taskObjectRepository, FactoryModel factoryModel)
        {
            if (taskObjectRepository == null)
                throw new ArgumentNullException("taskObjectRepository");
            _taskObjectRepository = taskObjectRepository;
            _factoryModel = factoryModel;
            // The StartDate and Time setters call each other until the time string and the time of
            // day agree, so this also fills Time from the current clock time.
            StartDate = DateTime.Now;
            // Choosing CleanupDb keeps IsManageFilesTask false. Choosing Daily next sets Interval
            // to 1.
            TaskType = TaskType.CleanupDb;
            TaskInt = TaskInterval.Daily;
        }

        #endregion

        #region Task Properties

        FILine line;
        /// <summary>
        /// Line
        /// </summary>
        public FILine Line
        {
            get { return line; }
            set
            {
                // Null is ignored, so a chosen line cannot be cleared through this property.
                // LoadTaskInfo writes the field directly when it must force a fresh assignment.
                if (value == line || value == null) return;
                line = value;
                OnPropertyChanged("Line");
            }
        }

        FIServer location;

        /// <summary>
        /// Location
        /// </summary>
        public FIServer Location
        {
            get { return location; }
            set
            {
                // Null is ignored, like Line. Once chosen, the server can only be replaced, not
                // cleared.
                if (value == location || value == null) return;
                location = value;
                OnPropertyChanged("Location");
            }
        }

        TaskInterval taskInt;

        /// <summary>
        /// Interval
        /// </summary>
        public TaskInterval TaskInt
        {
            get { return taskInt; }
            set
            {
                // 0 means no choice and is ignored. Daily, Weekly and Monthly set Interval to 1, 7
                // and 30 days. Interval then sets TaskInt back, which stops at the equality check
                // because taskInt is already stored.
                if (value == taskInt || value == 0) return;
                taskInt = value;
                if (value.Equals(TaskInterval.Daily)) Interval = 1;
                if (value.Equals(TaskInterval.Weekly)) Interval = 7;
                if (value.Equals(TaskInterval.Monthly)) Interval = 30;
                OnPropertyChanged("TaskInt");
            }
        }

        TaskType taskType;

        /// <summary>
        /// TaskType
        /// </summary>
        public TaskType TaskType
        {
            get { return taskType; }
            set
            {
                // 0 is ignored. ManageFiles turns IsManageFilesTask on and resets ArcArgs to
                // ManageFilesTask.xml, overwriting earlier input. CleanupDb turns
                // IsManageFilesTask off.
                if (value == taskType || value == 0) return;
                taskType = value;
                if (value == TaskType.CleanupDb) IsManageFilesTask = false;
                else if (value == TaskType.ManageFiles)
                {
                    IsManageFilesTask = true;
                    ArcArgs = "ManageFilesTask.xml";
                }
                OnPropertyChanged("TaskType");
            }
        }

        string name;

        /// <summary>
        /// sets or gets the scheduled task name
        /// </summary>
        public string Name
        {
            get { return name; }
            set
            {
                // Null is ignored. This name is also the key used to find, register and delete the
                // task in the scheduler.
                if (value == name || value == null) return;
                name = value;
                OnPropertyChanged("Name");
            }
        }

        bool status;

        /// <summary>
        /// sets or gets whether the scheduled task is enabled
        /// </summary>
        public bool Status
        {
            get { return status; }
            set
            {
                if (value == status) return;
                status = value;
                OnPropertyChanged("Status");
            }
        }

        DateTime startDate;

        /// <summary>
        /// sets or gets the scheduled task start date
        /// </summary>
        public DateTime StartDate
        {
            get { return startDate; }
            set
            {
                // A value at exactly midnight is treated as date-only: the current Time text is
                // parsed and added to its date, and this setter is entered again with the combined
                // value. Otherwise the time of day is copied back into Time. Example: a picked
                // date at 00:00 with Time set to 02:30 is stored as that date at 02:30.
                if (value == startDate) return;
                startDate = value;
                if (value.TimeOfDay == new TimeSpan()) StartDate = value.Date.Add(Utility.getTimeSpanFromString(Time));
                else { Time = Utility.getStringFromTimeSpan(StartDate.TimeOfDay); }
                OnPropertyChanged("StartDate");
            }
        }


        string time;

        /// <summary>
        /// sets or gets the scheduled task time
        /// </summary>
        public string Time
        {
            get { return time; }
            set
            {
                // Null is ignored. Rebuilds StartDate as its date plus the parsed time. The
                // StartDate setter then writes its time back here, and the equality check ends the
                // loop once the text matches.
                if (value == time || value == null) return;
                time = value;
                TimeSpan span = Utility.getTimeSpanFromString(time);
                DateTime tempDate = StartDate;
                StartDate = tempDate.Date.Add(span);
                OnPropertyChanged("Time");
            }
        }

        short interval;

        /// <summary>
        /// sets or gets the scheduled task interval in days
        /// </summary>
        public short Interval
        {
            get { return interval; }
            set
            {
                // Only 1, 7 and 30 map back to a TaskInt. Any other day count keeps the previous
                // TaskInt; for example, 14 stores 14 days and leaves TaskInt as it was. The saved
                // trigger always uses this number.
                if (value == interval) return;
                interval = value;
                switch (value)
                {
                    case 1:
                        TaskInt = TaskInterval.Daily;
                        break;
                    case 7:
                        TaskInt = TaskInterval.Weekly;
                        break;
                    case 30:
                        TaskInt = TaskInterval.Monthly;
                        break;
                }
                OnPropertyChanged("Interval");
            }
        }


        string user;

        /// <summary>
        /// sets or gets the scheduled task user/author
        /// </summary>
        public string User
        {
            get { return user; }
            set
            {
                // Null is ignored. The same value becomes the run-as account and the author on
                // save.
                if (value == user || value == null) return;
                user = value;
                OnPropertyChanged("User");
            }
        }

        string arcArgs;

        /// <summary>
        /// sets or gets the scheduled task input
        /// </summary>
        public string ArcArgs
        {
            get { return arcArgs; }
            set
            {
                // Null is ignored. SaveTask appends it after -o for ManageFiles tasks, and
                // LoadTaskInfo reads it back from the last word of the arguments.
                if (value == arcArgs || value == null) return;
                arcArgs = value;
                OnPropertyChanged("ArcArgs");
            }
        }

        bool _isSelected;

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        string password;

        /// <summary>
        /// sets or gets the scheduled task password
        /// </summary>
        public string Password
        {
            get { return password; }
            set
            {
                // Null is ignored. It is passed with User when the task is registered.
                // LoadTaskInfo never reads it back, so an edit needs it entered again before
                // validation passes.
                if (value == password || value == null) return;
                password = value;
                OnPropertyChanged("Password");
            }
        }

        bool _isNewTask;
        /// <summary>
        /// Controls the duplicate-name check in ValidateName. SaveTask and LoadTaskInfo set it to
        /// false.
        /// </summary>
        public bool IsNewTask
        {
            get { return _isNewTask; }
            set
            {
                if (value == _isNewTask)
                    return;
                _isNewTask = value;
                base.OnPropertyChanged("IsNewTask");
            }
        }

        bool _isManageFilesTask;
        /// <summary>
        /// Set only through TaskType: true for ManageFiles, false for CleanupDb.
        /// </summary>
        public bool IsManageFilesTask
        {
            get { return _isManageFilesTask; }
            set
            {
                if (value == _isManageFilesTask)
                    return;
                _isManageFilesTask = value;
                base.OnPropertyChanged("IsManageFilesTask");
            }
        }

        /// <summary>
        /// Delete the task specified by the attributes.
        /// </summary>
        public void DeleteTask()
        {
            try
            {
                // Location and Name must be set. If either is missing, the call throws and ends in
                // the general catch, which shows a delete failure.
                using (TaskService ts = new TaskService(Location.Name, null, null, (string)null, false))
                {
                    // The true argument makes the library throw if no task has this name, so a
                    // missing task is reported as a failure. The scheduler entry is removed before
                    // the repository and factory records, so if it fails nothing else changes.
                    ts.RootFolder.DeleteTask(Name, true);
                    _taskObjectRepository.RemoveTask(TaskObject);
                    _factoryModel.RemoveScheduledTask(Line.Name, Name);
                    _factoryModel.SaveToXML();
                    string msg1 = Name + ": " + LangResource.LangResource.STaskMsgTaskDelete;
                    UiMessage.Display(msg1, "", UiMessage.eType.Info);
                }
            }
            catch (FileNotFoundException)
            {
                // A FileNotFoundException from the calls above is shown as a server problem for
                // Location, not as a delete failure.
                string msg1 = Location.Name + ": " + LangResource.LangResource.STaskMsgServerFail;
                UiMessage.Display(msg1, msg1, UiMessage.eType.Warning);
            }
            catch (Exception e)
            {
                string msg1 = Name + ": " + LangResource.LangResource.STaskMsgTaskDeleteFail;
                UiMessage.Display(msg1, e.Message, UiMessage.eType.Warning);
            }
        }

        /// <summary>
        /// Creates or edits a task based on the attributes.
        /// </summary>
        /// <param name="SaveOrEdit"></param>
        /// <returns></returns>
        public bool SaveTask(bool SaveOrEdit)
        {
            // true builds and registers a new task; false rewrites the existing task with the same
            // Name. Returns true only when registration and both record updates finish. Every
            // failure shows a message and returns false instead of throwing.
            bool blReturn = false;
            try
            {
                using (TaskService ts = new TaskService(Location.Name, null, null, (string)null, false))
                {
                    if (SaveOrEdit)
                    {
                        try
                        {
                            TaskDefinition td = ts.NewTask();
                            td.Principal.UserId = User;
                            td.RegistrationInfo.Author = User;
                            // The task runs as User with a stored password at the highest run
                            // level, so Password is required.
                            td.Principal.LogonType = TaskLogonType.Password;
                            td.Principal.RunLevel = TaskRunLevel.Highest;

                            TriggerCollection tts = td.Triggers;
                            // All interval choices use a daily trigger stepped by Interval days,
                            // so Weekly means every 7 days from StartDate. Each run is limited to
                            // 30 minutes.
                            DailyTrigger tt = new DailyTrigger { DaysInterval = (short)Interval, StartBoundary = StartDate, ExecutionTimeLimit = new System.TimeSpan(0, 30, 0) };
                            tts.Add(tt);
                            if (TaskType.Equals(Model.TaskType.CleanupDb))
                            {
                                // LoadTaskInfo splits this description on ';' and ':' to find the
                                // Type and Line entries, so the format must stay in step with that
                                // parser.
                                td.RegistrationInfo.Description = "This task runs the Quavoria production database tool 'CleanupDb';" +
                                    "Type:" + Model.TaskType.CleanupDb.ToString() + ";" +
                                    "Line:" + Line.Name;
                                // Runs the tool through cmd /c, with the path quoted so spaces
                                // survive and the line name as the only argument. Example:
                                // C:\Tools\CleanupDb.exe and line L1 give /c
                                // "C:\Tools\CleanupDb.exe" L1.
                                string CleanupDbArgs = "/c " + '"' + App.Settings.CleanupDbPath + '"' + " " + Line.Name;
                                ActionCollection acs = td.Actions;
                                acs.Add(new ExecAction("cmd", CleanupDbArgs, App.Settings.DbControlStartupPath));
                            }
                            else if (TaskType.Equals(Model.TaskType.ManageFiles))
                            {
                                td.RegistrationInfo.Description = "This task runs the Quavoria file manager tool 'ManageFiles';" +
                                    "Type:" + Model.TaskType.ManageFiles.ToString() + ";" +
                                    "Line:" + Line.Name;
                                // ArcArgs goes last, where LoadTaskInfo expects it. A value
                                // containing a space would be read back only from its last word.
                                string arguments = "-l i -o " + ArcArgs;

                                ActionCollection acs = td.Actions;
                                acs.Add(new ExecAction(App.Settings.ManageFilesPath, arguments, App.Settings.ManageFilesStartupPath));
                            }
                            td.Settings.Enabled = Status;

                            // Registered under Name in the root folder with User and Password.
                            ts.RootFolder.RegisterTaskDefinition(Name, td, TaskCreation.Create, User, Password, TaskLogonType.Password);

                            IsNewTask = false;

                            // The task is read back from the scheduler, so the repository holds
                            // the registered version. An empty UserId is filled from Author, as
                            // LoadTaskInfo also does.
                            Task newTask = ts.GetTask(Name);

                            if (string.IsNullOrEmpty(newTask.Definition.Principal.UserId))
                                newTask.Definition.Principal.UserId = newTask.Definition.RegistrationInfo.Author;

                            _taskObjectRepository.AddTask(newTask);
                            TaskObject = newTask;
                            // The record is written only after the scheduler accepted the task, so
                            // a failed registration leaves the XML untouched.
                            _factoryModel.AddScheduledTask(Line.Name, Name, TaskType, Location);
                            _factoryModel.SaveToXML();
                            UiMessage.Display(LangResource.LangResource.STaskMsgTaskCreateSuccess, "", UiMessage.eType.Info);
                            blReturn = true;
                        }
                        catch (Exception e)
                        {
                            string msg1 = LangResource.LangResource.STaskMsgTaskCreateFail;
                            UiMessage.Display(msg1, e.Message, UiMessage.eType.Error);
                            blReturn = false;
                        }
                    }
                    else if (!SaveOrEdit)
                    {
                        try
                        {
                            // The existing definition is reused, so settings not set here, such as
                            // the run level, stay as they were. Triggers and actions are cleared
                            // and rebuilt from the current fields.
                            Task oldTask = ts.GetTask(Name);

                            TaskDefinition td = oldTask.Definition;
                            td.Principal.UserId = User;
                            td.RegistrationInfo.Author = User;
                            td.Principal.LogonType = TaskLogonType.Password;
                            td.Settings.Enabled = Status;

                            td.Triggers.Clear();
                            TriggerCollection tts = td.Triggers;
                            DailyTrigger tt = new DailyTrigger { DaysInterval = (short)Interval, StartBoundary = StartDate, ExecutionTimeLimit = new System.TimeSpan(0, 30, 0) };
                            tts.Add(tt);

                            td.Actions.Clear();
                            if (TaskType.Equals(Model.TaskType.CleanupDb))
                            {
                                td.RegistrationInfo.Description = "This task runs the Quavoria production database tool 'CleanupDb';" +
                                    "Type:" + Model.TaskType.CleanupDb.ToString() + ";" +
                                    "Line:" + Line.Name;
                                string CleanupDbArgs = "/c " + '"' + App.Settings.CleanupDbPath + '"' + " " + Line.Name;
                                td.Actions.Add(new ExecAction("cmd", CleanupDbArgs, App.Settings.DbControlStartupPath));
                            }
                            else if (TaskType.Equals(Model.TaskType.ManageFiles))
                            {
                                td.RegistrationInfo.Description = "This task runs the Quavoria file manager tool 'ManageFiles';" +
                                    "Type:" + Model.TaskType.ManageFiles.ToString() + ";" +
                                    "Line:" + Line.Name;
                                string arguments = "-l i -o " + ArcArgs;

                                td.Actions.Add(new ExecAction(App.Settings.ManageFilesPath, arguments, App.Settings.ManageFilesStartupPath));
                            }
                            // TaskCreation.Update overwrites the task registered under Name.
                            ts.RootFolder.RegisterTaskDefinition(Name, td, TaskCreation.Update, User, Password, TaskLogonType.Password);

                            // The repository receives the Task object that was read before
                            // registration.
                            _taskObjectRepository.ReplaceTask(oldTask);
                            TaskObject = oldTask;
                            _factoryModel.EditScheduledTask(Line.Name, Name, TaskType, Location);
                            _factoryModel.SaveToXML();
                            UiMessage.Display(LangResource.LangResource.STaskMsgTaskEditSuccess, "", UiMessage.eType.Info);
                            blReturn = true;
                        }
                        catch (Exception e)
                        {
                            string msg1 = LangResource.LangResource.STaskMsgTaskEditFail;
                            UiMessage.Display(msg1, e.Message, UiMessage.eType.Error);
                            blReturn = false;
                        }
                    }
                }
            }
            catch (FileNotFoundException)
            {
                string msg1 = Location.Name + ": " + LangResource.LangResource.STaskMsgServerFail;
                UiMessage.Display(msg1, msg1, UiMessage.eType.Warning);
                blReturn = false;
            }
            catch (Exception e)
            {
                // Errors raised outside the inner blocks, such as a null Location, are reported as
                // a create failure even on the edit path.
                string msg1 = LangResource.LangResource.STaskMsgTaskCreateFail;
                UiMessage.Display(msg1, e.Message, UiMessage.eType.Error);
                blReturn = false;
            }
            return blReturn;
        }

        /// <summary>
        /// Gets whether the scheduled task is valid and can be saved.
        /// </summary>
        public bool CanSave
        {
            // Reading CanSave runs IsValid, which also rewrites Errors.
            get { return IsValid; }
        }

        /// <summary>
        /// Loads a valid scheduled task onto the attributes.
        /// </summary>
        private void LoadTaskInfo()
        {
            try
            {
                TaskDefinition td = _taskObject.Definition;
                // Expects the first trigger to be a DailyTrigger, as SaveTask creates it. Any
                // other trigger leaves tt null, the next line throws, and the catch reports the
                // load failure before any field is set.
                DailyTrigger tt = td.Triggers[0] as DailyTrigger;
                Name = _taskObject.Name;
                // The Interval setter already maps 1, 7 and 30 to TaskInt, so the switch below
                // assigns equal values and changes nothing.
                Interval = tt.DaysInterval;
                // StartDate carries the time, so its setter fills Time before the explicit
                // assignment below.
                StartDate = tt.StartBoundary;
                Status = td.Settings.Enabled;
                Time = Utility.getStringFromTimeSpan(tt.StartBoundary.TimeOfDay);
                IsNewTask = false;

                switch (tt.DaysInterval)
                {
                    case 1:
                        TaskInt = TaskInterval.Daily;
                        break;
                    case 7:
                        TaskInt = TaskInterval.Weekly;
                        break;
                    case 30:
                        TaskInt = TaskInterval.Monthly;
                        break;
                }

                // Falls back to Author when the principal has no user ID.
                User = td.Principal.UserId;
                if (string.IsNullOrEmpty(User))
                    User = td.RegistrationInfo.Author;

                // Only the Line and Type keys are used. Example: ';Type:CleanupDb;Line:L1' sets
                // CleanupDb and then looks up line L1. A null description throws here and ends in
                // the catch.
                var stringParts = td.RegistrationInfo.Description.Split(';');
                foreach (string part in stringParts)
                {
                    if (part.Contains(':'))
                    {
                        string[] separators = { ":" };
                        string[] itemArray = part.Split(separators, StringSplitOptions.None);
                        if (itemArray[0] == "Line")
                        {
                            // Single throws unless exactly one line has this name. The task must
                            // also be listed by Name under that line's Tasks, because Location
                            // comes only from that stored record, not from the scheduler.
                            Line = _factoryModel.Lines.Where(n => n.Name == itemArray[1]).Single();
                            Location = Line.Tasks.Tasks.Where(n => n.Name == Name).Single().Location;
                        }
                        if (itemArray[0] == "Type")
                        {
                            if (itemArray[1] == "CleanupDb")
                            {
                                TaskType = Model.TaskType.CleanupDb;
                                ActionCollection acs = td.Actions;
                                // Assumes the first action is an ExecAction built as SaveTask does
                                // for CleanupDb.
                                ExecAction ea = acs[0] as ExecAction;
                                // Takes the arguments from "exe" onward, for example: exe" L 1
                                // gives args[1] = L 1. This only works when the tool path ends in
                                // "exe".
                                string[] args = (ea.Arguments.Substring(ea.Arguments.IndexOf("exe"))).Split(new[] { ' ' }, 2);
                                // Clears the field directly so the next assignment is never
                                // skipped as equal and always raises Line.
                                line = null;
                                Line = _factoryModel.Lines.Where(n => n.Name == args[1]).Single();
                            }
                            if (itemArray[1] == "ManageFiles")
                            {
                                TaskType = Model.TaskType.ManageFiles;
                                ActionCollection acs = td.Actions;
                                ExecAction ea = acs[0] as ExecAction;
                                // Takes everything from the last space to the end and trims it, so
                                // '-l i -o Files.xml' gives ArcArgs Files.xml.
                                string args = ea.Arguments.Substring(ea.Arguments.LastIndexOf(' '), ea.Arguments.Length - ea.Arguments.LastIndexOf(' '));
                                ArcArgs = args.Trim();
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any parse or lookup failure is shown rather than thrown, so the view model keeps
                // whatever fields were set before the failure.
                string msg1 = LangResource.LangResource.STaskMsgLoadInfoFail;
                UiMessage.Display(msg1, ex.Message, UiMessage.eType.Error);
            }
        }

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            // There is no object-level message; errors are reported per property through the
            // indexer.
            get { return null; }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            // Returns the message for one property, or null when it is valid or not in
            // ValidatedProperties.
            get { return this.GetValidationError(propertyName); }
        }

        // All of the TaskObject properties that are validated.
        static readonly string[] ValidatedProperties =
        {
			"Line", "Location",
			"Name", "User", "Password", "StartDate", "Time","ArcArgs"
		};

        /// <summary>
        /// Returns true if this TaskObject is valid.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Errors is reset on every read. Each failing property's message is then appended,
                // the first alone and the rest after ' / '. Example: missing Name and Password
                // give NameMsg / PasswordMsg. Returns false whenever any message was added.
                Errors = null;

                // Validate all of the TaskObject properties and make sure that 
                // none of them return a validation error.
                string error = null;
                int i = 0;
                foreach (string s in ValidatedProperties)
                {
                    error = GetValidationError(s);
                    if (error != null)
                    {
                        if (i == 0) Errors += error;
                        else Errors = Errors + " / " + error;
                        i++;
                    }
                }
                if (Errors != null) return false;
                return true;
            }
        }

        /// <summary>
        /// Returns an error message indicating what is wrong with this object.
        /// </summary>
        public string Errors;

        /// <summary>
        /// Returns an error message indicating what is wrong with this object.
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        private string GetValidationError(string propertyName)
        {
            // Names outside the list return null before the switch, so the Debug.Fail branch is
            // reached only if the list and the switch cases differ.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            string error = null;

            switch (propertyName)
            {
                case "Line":
                    error = this.ValidateLine();
                    break;
                case "Location":
                    error = this.ValidateLocation();
                    break;
                case "Name":
                    error = this.ValidateName();
                    break;
                case "User":
                    error = this.ValidateUser();
                    break;
                case "Password":
                    error = this.ValidatePassword();
                    break;
                case "StartDate":
                    error = this.ValidateStartDate();
                    break;
                case "Time":
                    error = this.ValidateTime();
                    break;
                case "ArcArgs":
                    error = this.ValidateInput();
                    break;
                default:
                    Debug.Fail("Unexpected property being validated on TaskObjectViewModel: " + propertyName);
                    break;
            }

            return error;
        }

        private string ValidateLine()
        {
            if (this.Line == null)
            {
                return LangResource.LangResource.STasksMsgLine;
            }

            return null;
        }

        private string ValidateLocation()
        {
            if (this.Location == null)
            {
                return LangResource.LangResource.STasksMsgLocation;
            }
            return null;
        }
        private string ValidateName()
        {
            if (IsStringMissing(Name))
            {
                return LangResource.LangResource.STasksMsgName;
            }
            else
            {
                // Duplicate names are rejected only while IsNewTask is true. An existing task may
                // keep its own name.
                if (IsNewTask)
                {
                    if (_taskObjectRepository.ContainsTaskByName(Name))
                        return LangResource.LangResource.STasksMsgExists;
                    return null;
                }
                else
                    return null;
            }
        }

        private string ValidateUser()
        {
            if (IsStringMissing(this.User))
            {
                return LangResource.LangResource.STasksMsgUser;
            }

            return null;
        }

        private string ValidatePassword()
        {
            if (IsStringMissing(this.Password))
            {
                return LangResource.LangResource.STasksMsgPassword;
            }

            return null;
        }

        private string ValidateStartDate()
        {
            if (StartDate == null)
            {
                return LangResource.LangResource.STasksMsgDate;
            }

            return null;
        }

        private string ValidateTime()
        {
            if (IsStringMissing(this.Time))
            {
                return LangResource.LangResource.STasksMsgTime;
            }

            return null;
        }

        private string ValidateInput()
        {
            // ArcArgs is required only for ManageFiles tasks; CleanupDb accepts it empty.
            if (TaskType == Model.TaskType.ManageFiles)
            {
                if (IsStringMissing(this.ArcArgs))
                {
                    return LangResource.LangResource.STasksMsgInput;
                }
            }
            return null;
        }
        #endregion // IDataErrorInfo Members

        #region Private Helpers

        static bool IsStringMissing(string value)
        {
            // Null, empty and whitespace-only strings all count as missing.
            return
                String.IsNullOrEmpty(value) ||
                value.Trim() == String.Empty;
        }

        #endregion // Private Helpers

        #endregion
    }
}
