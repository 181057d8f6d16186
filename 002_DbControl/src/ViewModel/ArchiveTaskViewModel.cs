/*
 * Edits one archive task for the task window by wrapping a DeleteTask, a BackupTask, or both, and
 * exposing their shared fields as bindable properties. Reads take the delete task first and fall
 * back to the backup task, returning 0, false or an empty string when neither exists. Writes go to
 * every task present. Setting ArcType keeps only the matching kind of task and creates a new one
 * when needed, and ArcTask and ArcType set each other so that the action and the kind agree.
 * Validation runs per property through IDataErrorInfo, and IsValid checks all validated properties
 * at once while also filling Errors.
 */
using DbControl.LangResource;
using DbControl.Model;
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace DbControl.ViewModel
{
    /// <summary>
    /// Wraps either a DeleteTask or a BackupTask for editing. The properties read the delete task
    /// first, so if both are present the backup task is skipped on reads; writes go to both.
    /// </summary>
    public class ArchiveTaskViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// These are public auto-properties. Once ArcType is set to Backup or Deletion, only the
        /// matching one is kept and the other becomes null.
        /// </summary>
        public DeleteTask _deleteTask {get;set;}
        public BackupTask _backupTask {get;set;}

        #endregion 

        #region Constructors

        public ArchiveTaskViewModel(DeleteTask deleteTask){
            _deleteTask = deleteTask;
        }

        public ArchiveTaskViewModel(BackupTask backupTask) {
            _backupTask = backupTask;
        }

        /// <summary>
        /// Starts with both tasks so a new task can be edited before its kind is chosen. Until
        /// ArcType is set, reads come from the delete task and writes go to both.
        /// </summary>
        public ArchiveTaskViewModel(){
            _backupTask = new BackupTask();
            _deleteTask = new DeleteTask();
        }

        #endregion

        #region Properties

        /// <summary>
        /// Get task used for ArchiveTask Window
        /// </summary>
        public ArchiveTask ArcTask
        {
            get {
                if (_deleteTask != null)
                    return _deleteTask.ArcTask;
                if (_backupTask != null)
                    return _backupTask.ArcTask;
                // 0 is the result when there is no task, and ValidateAction treats it as missing.
                return 0; }
            set
            {
                if (_deleteTask != null)
                    _deleteTask.ArcTask = value;
                if (_backupTask != null)
                    _backupTask.ArcTask = value;

                // Each action picks its batch file and forces the matching ArcType. The tasks
                // already hold the new action before ArcType is set, so the ArcType setter sees it
                // and does not set ArcTask back. This ordering keeps the two setters from calling
                // each other endlessly.
                if (value == ArchiveTask.Copy) {
                    Execute = "CopyFiles.bat";
                    if (ArcType != ArchiveType.Backup)
                        ArcType = ArchiveType.Backup;
                        }
                if (value == ArchiveTask.Move) {
                    Execute = "MoveFiles.bat";
                    if (ArcType != ArchiveType.Backup)
                        ArcType = ArchiveType.Backup;
                        }
                if (value == ArchiveTask.Delete) {
                    Execute = "DeleteFiles.bat";
                    if (ArcType != ArchiveType.Deletion)
                        ArcType = ArchiveType.Deletion;
                        }
                
                OnPropertyChanged("ArcTask");
            }
        }

        /// <summary>
        /// Get task for window when adding new task
        /// </summary>
        public ArchiveType ArcType
        {
            get {
                if (_deleteTask != null)
                    return _deleteTask.ArcType; 
                if (_backupTask != null)
                    return _backupTask.ArcType;
                return 0; }
            set {
                if (_deleteTask != null)
                    _deleteTask.ArcType = value;
                if (_backupTask != null)
                    _backupTask.ArcType = value;

                // Switching to Backup clears Destination, turns a Delete action into Copy, and
                // then drops the delete task. If only a delete task existed, a newly constructed
                // BackupTask takes its place, and this setter copies none of the delete task's
                // Source, Filter or Execute into it. For example, with both tasks present, the
                // existing backup task is kept and only the delete task is removed.
                if (value == ArchiveType.Backup){
                    Destination = "";
                    if (ArcTask == ArchiveTask.Delete)
                        ArcTask = ArchiveTask.Copy;

                    if (_backupTask == null & _deleteTask != null)
                        _backupTask = new BackupTask();
                    _deleteTask = null;
                }
                // Switching to Deletion sets Destination to null on a backup task that is still
                // present and forces the Delete action. It then keeps only a delete task, creating
                // one if only a backup task existed.
                if (value == ArchiveType.Deletion) {
                    Destination = null;
                    if (ArcTask != ArchiveTask.Delete)
                        ArcTask = ArchiveTask.Delete;

                    if (_deleteTask == null & _backupTask != null)
                        _deleteTask = new DeleteTask();
                    _backupTask = null;
                }
                OnPropertyChanged("ArcType");
            }   
        }

        /// <summary>
        /// Program can allow tasks exist, but not execute them
        /// </summary>
        public bool IsActive
        {
            get {
                if (_deleteTask != null)
                    return _deleteTask.Active;
                if (_backupTask != null)
                    return _backupTask.Active; 
                return false; }
            set{
                if (_deleteTask != null)
                    _deleteTask.Active = value;
                if (_backupTask != null)
                    _backupTask.Active = value;
                OnPropertyChanged("IsActive");
            }
        }

        public string Source
        { 
            get{
                // Source, Execute and Filter are reached through a Value member on each task,
                // without a null check, so each present task must have them.
                if (_deleteTask != null)
                    return _deleteTask.Source.Value;
                if (_backupTask != null)
                    return _backupTask.Source.Value;
                return "";
            }
            set {

                if (_deleteTask != null)
                    _deleteTask.Source.Value = value;
                if (_backupTask != null)
                    _backupTask.Source.Value = value;
                OnPropertyChanged("Source");
            }
        }

        public string Destination
        {
            // Only a backup task has a destination. With a delete task alone, reads give an empty
            // string, and writes only raise the change notification.
            get {
                if (_backupTask != null)
                    return _backupTask.Destination.Value;
                return "";
            }
            set{
                if (_backupTask != null)
                    _backupTask.Destination.Value = value;

                OnPropertyChanged("Destination");

            }
        }

        public string Execute
        {
            get{
                if (_deleteTask != null)
                    return _deleteTask.Execute.Value;
                if (_backupTask != null)
                    return _backupTask.Execute.Value;
                return "";

            }
            set{
                if (_deleteTask != null)
                    _deleteTask.Execute.Value = value;
                if (_backupTask != null)
                    _backupTask.Execute.Value = value;
                OnPropertyChanged("Execute");
            }
        }

        /// <summary>
        /// This number goes with the filter type chosen through IsFilterWithin or IsFilterPrior,
        /// and ValidateFilter rejects zero or negative values.
        /// </summary>
        public int Filter
        {
            get{
                if (_deleteTask != null)
                    return _deleteTask.Filter.Value;
                if (_backupTask != null)
                    return _backupTask.Filter.Value;
                return 0;
            }
            set{
                if (_deleteTask != null)
                    _deleteTask.Filter.Value = value;
                if (_backupTask != null)
                    _backupTask.Filter.Value = value;
                OnPropertyChanged("Filter");
            }
        }

        /// <summary>
        /// Cached result of the last read. The getter recomputes it from the task's filter type
        /// whenever a task exists, and the setter compares new values against it.
        /// </summary>
        private bool isFilterWithin;
        public bool IsFilterWithin
        {
            get{
                if (_deleteTask != null) {
                    if (_deleteTask.Filter.Type == FilterType.Within)
                        isFilterWithin = true;
                    else
                        isFilterWithin = false;
                }
                else if (_backupTask != null) {
                    if (_backupTask.Filter.Type == FilterType.Within)
                        isFilterWithin = true;
                    else
                        isFilterWithin = false;
                }
                return isFilterWithin;
            }
            set{
                if (value == isFilterWithin)
                    return;
                isFilterWithin = value;
                // Only true changes the task's filter type, so IsFilterWithin and IsFilterPrior
                // act like a radio pair. Setting false only updates the cached field, which the
                // next read overwrites from the task.
                if (value) {
                    if (_deleteTask != null)
                        _deleteTask.Filter.Type = FilterType.Within;
                    if (_backupTask != null)
                        _backupTask.Filter.Type = FilterType.Within;
                }
                OnPropertyChanged("IsFilterWithin");
            }
        }

        private bool isFilterPrior;
        public bool IsFilterPrior
        {
            get
            {
                if (_deleteTask != null) {
                    if (_deleteTask.Filter.Type == FilterType.Prior)
                        isFilterPrior = true;
                    else
                        isFilterPrior = false;
                }
                else if (_backupTask != null) {
                    if (_backupTask.Filter.Type == FilterType.Prior)
                        isFilterPrior = true;
                    else
                        isFilterPrior = false;
                }
                return isFilterPrior;
            }
            set 
            {
                if (value == isFilterPrior)
                    return;
                isFilterPrior = value;
                if (value) {
                    if (_deleteTask != null)
                        _deleteTask.Filter.Type = FilterType.Prior;
                    if (_backupTask != null)
                        _backupTask.Filter.Type = FilterType.Prior;
                }
                OnPropertyChanged("IsFilterPrior");
            }
        }

        /// <summary>
        /// This and IsNewTask are view state kept here and never written to either task.
        /// </summary>
        private bool _isSelected;
        public bool IsSelected {
            get{ return _isSelected;}
            set{
                if (value == _isSelected)
                    return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        private bool _isNewTask;
        public bool IsNewTask
        {
            get{ return _isNewTask;}
            set {
                if (value == _isNewTask)
                    return;
                _isNewTask = value;
                OnPropertyChanged("IsNewTask");
            }
        }

        /// <summary>
        /// Reading CanSave runs full validation, so it also refreshes Errors.
        /// </summary>
        public bool CanSave {
            get { return IsValid; }
        }
        #endregion

        #region Validation
        
        #region Standard Property Validation

        string IDataErrorInfo.Error {
            // There is no object-level error. Per-property messages come from the indexer, and the
            // combined text comes from Errors.
            get { return null; }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get { return GetValidationError(propertyName); }
        }

        /// <summary>
        /// The properties IsValid checks, in the order their messages are joined;
        /// GetValidationError treats any other name as valid.
        /// </summary>
        private static readonly string[] ValidatedProperties = 
        {
            "ArcType",
            "ArcTask",
            "Source",
            "Filter",
            "Destination"
        };

        /// <summary>
        /// Validates all properties; returns true if all properties are valid.
        /// </summary>
        public bool IsValid
        {
            get {
                // Errors is cleared at the start of each check so messages from an earlier run are
                // not kept.
                Errors = null;
                string error = null;
                int count = 0;
                foreach (string property in ValidatedProperties){
                    error = GetValidationError(property);
                    if (error != null){
                        // The first message is appended to null, which yields just the message;
                        // later ones get a " / " separator. Failing Source and Filter therefore
                        // give "source message / filter message".
                        if (count == 0)
                            Errors += error;
                        else
                            Errors = Errors + " / " + error;
                        count++;
                    }
                }
                if (Errors != null)
                    return false;
                return true;
            }
        }

        /// <summary>
        /// Returns a human-readable string describing any validation errors found with the Model (DataErrorInfo). 
        /// It is expected that the User Interface layer will validate all properties when this property is accessed and return the result of that validation.
        /// "validator" objects.This can be used to indicate that there are one or more invalid properties in the Model in the User Interface layer.
        /// </summary>
        public string Errors;

        /// <summary>
        /// Returns an error message indicating what is wrong with this object.
        /// </summary>
        /// <returns>Null if property is valid</returns>
        private string GetValidationError(string propertyName)
        {
            // Names outside ValidatedProperties, such as IsActive, count as valid. The default
            // case below is reached only if a name is added to the array without a matching case,
            // and Debug.Fail only fires in debug builds.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            string error = null;

            switch (propertyName) {
                #region ArcType


                case "ArcType":
                    error = ValidateType();
                    break;
                #endregion
                #region ArcTask


                case "ArcTask":
                    error = ValidateAction();
                    break;
                #endregion
                #region Source


                case "Source":
                    error = ValidateSource();
                    break;
                #endregion
                #region Filter


                case "Filter":
                    error = ValidateFilter();
                    break;
                #endregion
                #region Destination


                case "Destination":
                    error = ValidateDestination();
                    break;
                #endregion
                default:
                    Debug.Fail("Unexpected property being validated on ArchiveTask object: " + propertyName);
                    break;
            }
            return error;
        }
        #endregion
        #region Individual property Validation

        private string ValidateAction()
        {
            // 0 is what ArcTask returns when neither task exists or no action has been stored.
            if (ArcTask == 0) {
                return LangResource.LangResource.MsgATaskValTask;
            }
            return null;
        }

        private string ValidateType()
        {
            // 0 is what ArcType returns when neither task exists or no type has been stored.
            if (ArcType == 0)
            {
                return LangResource.LangResource.MsgATaskValType;
            }
            return null;
        }

        private string ValidateSource()
        {
            if (IsStringMissing(Source))
            {
                return LangResource.LangResource.MsgATaskValSource;
            }
            return null;
        }

        private string ValidateFilter()
        {
            if (IsValueInvalid(Filter))
            {
                return LangResource.LangResource.MsgATaskValFilter;
            }
            return null;
        }

        private string ValidateDestination()
        {
            // Destination is required only for backups; deletions pass whatever it holds.
            if (ArcType == ArchiveType.Backup)
            {
                if (IsStringMissing(Destination))
                {
                    return LangResource.LangResource.MsgATaskValDest;
                }
            }
            return null;
        }
        #endregion
        #region Helper Functions
        static bool IsStringMissing(string value)
        {
            // Null, empty and whitespace-only strings all count as missing.
            return string.IsNullOrEmpty(value) || value.Trim() == string.Empty;
        }

        static bool IsValueInvalid(int value)
        {
            // Only positive values pass: 1 is valid, while 0 and -5 are not.
            if (value > 0){
                return false;
            }
                return true;
            }
        #endregion
        #endregion
    }


}
