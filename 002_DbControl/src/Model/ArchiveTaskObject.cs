/*
 * Holds the settings of one archive job and checks them for data binding through IDataErrorInfo.
 * Assigning ExecutePath also sets ArcTask and ArcType when the value is one of three batch-file
 * names, so the task and type checks depend on that assignment. The indexer and IsValid both go
 * through GetValidationError, which maps a name from ValidatedProperties to one Validate method
 * returning a localized message or null. IsValid runs every listed check and stores the joined
 * messages in Errors.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using DbControl.LangResource;

namespace DbControl.Model
{
    public class ArchiveTaskObject : IDataErrorInfo
    {
        public ArchiveTaskObject() { }

        /// <summary>
        /// ArcTask and ArcType are not parameters because the ExecutePath assignment in the
        /// initializer derives them.
        /// </summary>
        public static ArchiveTaskObject CreateArcObject(int id, bool isActive, string sourcePath, string projectName, string server, string executePath, int filter, string destinationPath)
        {
            return new ArchiveTaskObject()
            {
                Id = id,
                IsActive = isActive,
                SourcePath = sourcePath,
                ProjectName = projectName,
                Server = server,
                ExecutePath = executePath,
                Filter = filter,
                DestinationPath = destinationPath
            };
        }

        public int Id { get; set; }
        public ArchiveTask ArcTask { get; set; }
        public ArchiveType ArcType { get; set; }
        public bool IsActive { get; set; }
        public string SourcePath { get; set; }
        public string ProjectName { get; set; }
        public string Server { get; set; }

        private string executePath;
        public string ExecutePath
        {
            get
            {
                return executePath;
            }
            set
            {
                executePath = value;
                // Matching is exact and case-sensitive on the whole string, so a full path ending
                // in CopyArchives.bat matches none of the three names. A value that matches none
                // leaves ArcTask and ArcType as they were; on a new object that is the zero value,
                // which ValidateArcTask and ValidateArcType report as unset. Copy and Move both
                // give Backup, and Delete gives Deletion.
                if (value == "CopyArchives.bat")
                {
                    ArcTask = ArchiveTask.Copy;
                    ArcType = ArchiveType.Backup;
                }

                if (value == "MoveArchives.bat")
                {
                    ArcTask = ArchiveTask.Move;
                    ArcType = ArchiveType.Backup;
                }

                if (value == "DeleteArchives.bat")
                {
                    ArcTask = ArchiveTask.Delete;
                    ArcType = ArchiveType.Deletion;
                }
            }
        }
        public int Filter { get; set; }
        public string DestinationPath { get; set; }

        #region IDataErrorInfo

        /// <summary>
        /// "Task" and "Type" are keys for ArcTask and ArcType rather than property names. A binding
        /// that asks the indexer about "ArcTask" therefore gets no error, so these two are checked
        /// through IsValid or by asking for these keys.
        /// </summary>
        static readonly string[] ValidatedProperties = 
        { 
            "Task",
            "Type",
            "ProjectName",
            "Server",
            "ExecutePath",
            "Filter",
            "SourcePath",
            "DestinationPath"
        };

        #region IDataErrorInfo Members

        /// <summary>
        /// No object-level error is reported; errors come per property through the indexer.
        /// </summary>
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
                // Reading IsValid rewrites Errors as a side effect, so Errors reflects the last
                // read. Example: with ProjectName and Server blank, Errors becomes the project
                // message, then " / " and the server message, and the result is false.
                Errors = null;
                string error = null;
                int count = 0;

                foreach (string property in ValidatedProperties)
                {
                    error = GetValidationError(property);
                    if (error != null)
                    {
                        // The first message is appended to null, which string concatenation treats
                        // as empty, so no leading separator appears.
                        if (count == 0)
                            Errors += error;
                        else
                            Errors += " / " + error;

                        count += 1;
                    }
                }
                
                if (Errors != null)
                    return false;
                else
                    return true;
            }
        }

        /// <summary>
        /// Filled only by IsValid; null when the last check found no errors or IsValid has not been
        /// read yet.
        /// </summary>
        public string Errors;

        string GetValidationError(string propertyName)
        {
            // Unknown names return null before the switch, so the Debug.Fail branch is reached
            // only if a name is added to the list without a matching case.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0) return null;

            string error = null;
            switch (propertyName)
            {
                case "Task": 
                    error = this.ValidateArcTask();
                    break;
                case "Type":
                    error = this.ValidateArcType();
                    break;
                case "ProjectName":
                    error = this.ValidateProjectName();
                    break;
                case "Server":
                    error = this.ValidateServer();
                    break;
                case "ExecutePath": 
                    error = this.ValidateExecutePath();
                    break;
                case "Filter":
                    error = this.ValidateFilter();
                    break;
                case "SourcePath":
                    error = this.ValidateSourcePath();
                    break;
                case "DestinationPath":
                    error = this.ValidateDestinationPath();
                    break;
                default:
                    Debug.Fail("Unexpected property being validated on Task Schedule Object: " + propertyName);
                    break;
            }
            return error;
        }

        string ValidateProjectName()
        {
            if (IsStringMissing(ProjectName))
            {
                return LangResource.LangResource.MsgATaskValProject;
            }
            return null;
        }

        string ValidateServer()
        {
            if (IsStringMissing(Server))
            {
                return LangResource.LangResource.MsgATaskValServer;
            }
            return null;
        }

        string ValidateExecutePath()
        {
            if (IsStringMissing(ExecutePath))
            {
                return LangResource.LangResource.MsgATaskValExecute;
            }
            return null;
        }

        string ValidateSourcePath()
        {
            if (IsStringMissing(SourcePath))
            {
                return LangResource.LangResource.MsgATaskValSource;
            }
            return null;
        }

        string ValidateDestinationPath()
        {
            // A destination is required only for the Backup type, which covers copy and move jobs;
            // a delete job passes with no destination.
            if (ArcType.Equals(ArchiveType.Backup))
            {
                if (IsStringMissing(DestinationPath))
                {
                    return LangResource.LangResource.MsgATaskValDest;
                }
            }
            return null;
        }

        string ValidateFilter()
        {
            // Zero and negative filters are both rejected; 1 is the smallest accepted value.
            if (Filter <= 0)
            {
                return LangResource.LangResource.MsgATaskValFilter;
            }
            return null;
        }

        string ValidateArcType()
        {
            // Zero is the default left when neither ExecutePath nor a direct assignment set a
            // type.
            if (ArcType == 0)
            {
                return LangResource.LangResource.MsgATaskValType;
            }
            return null;
        }

        string ValidateArcTask()
        {
            if (ArcTask == 0)
            {
                return LangResource.LangResource.MsgATaskValTask;
            }
            return null;
        }

        static bool IsStringMissing(string value)
        {
            // Whitespace-only text counts as missing: "   " trims to empty and fails, while " a "
            // passes.
            return string.IsNullOrEmpty(value) || value.Trim() == string.Empty;
        }

        #endregion // IDataErrorInfo
    }
}
