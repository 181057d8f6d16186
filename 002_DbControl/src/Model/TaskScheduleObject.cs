/*
 * Holds the user-editable settings of one scheduled task next to its default TaskInt, TaskType,
 * TaskLogon and InitName values. It checks Name, Arguments and Time for data binding through
 * IDataErrorInfo. The indexer and IsValid share GetValidationError, which checks only the three
 * names in ValidatedProperties. StartDate, Interval and the default values are not checked.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using DbControl.LangResource;

namespace DbControl.Model
{
    public class TaskScheduleObject : IDataErrorInfo
    {
        public TaskScheduleObject()
        {
            // Today's date with the time at midnight, so a new task starts from the current day.
            StartDate = DateTime.Today;
        }

        //default configuration
	    public TaskInterval TaskInt { get; set; }
        public TaskType TaskType { get; set; }
        public TaskLogon TaskLogon { get; set; }
        public string InitName { get; set; }

        //own configuration
        public string Name { get; set; }
        public bool Status { get; set; }
        public DateTime StartDate { get; set; }
        public string Time { get; set; }
        public Int16 Interval { get; set; }
        public string Arguments { get; set; }

        #region IDataErrorInfo

        static readonly string[] ValidatedProperties = 
        { 
            "Name",
            "Arguments",
            "Time"
        };

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            get { return null; }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                return this.GetValidationError(propertyName);
            }
        }

        #endregion // IDataErrorInfo Members

        /// <summary>
        /// Returns true if this object has no validation errors.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // Stops at the first failing property and records no message text.
                foreach (string property in ValidatedProperties)
                    if (GetValidationError(property) != null) return false;
                
                return true;
            }
        }

        string GetValidationError(string propertyName)
        {
            // Names outside the list give null before the switch, so Debug.Fail runs only if the
            // list and the cases drift apart.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0) return null;
            
            string error = null;
            switch (propertyName)
            {
                case "Name":
                    error = this.ValidateName();
                    break;
                case "Arguments":
                    error = this.ValidateArguments();
                    break;
                case "Time":
                    error = this.ValidateTime();
                    break;
                default:
                    Debug.Fail("Unexpected property being validated on Task Schedule Object: " + propertyName);
                    break;
            }
            
            return error;
        }

        string ValidateName()
        {
            if (IsStringMissing(Name)) 
            {
	            return LangResource.LangResource.MsgSTaskValName;
            }
            return null;
        }

        string ValidateArguments()
        {
            if (IsStringMissing(Arguments))
            {
                return LangResource.LangResource.MsgSTaskValArg;
            }
            return null;
        }

        string ValidateTime()
        {
            // Time is checked only for presence; any non-blank text, such as "abc", passes.
            if (IsStringMissing(Time))
            {
                return LangResource.LangResource.MsgSTaskValTime;
            }
            return null;
        }


        static bool IsStringMissing(string value)
        {
            // Whitespace-only input counts as missing, e.g. "  " fails.
            return string.IsNullOrEmpty(value) || value.Trim() == string.Empty;
        }

        #endregion // IDataErrorInfo
    }
}
