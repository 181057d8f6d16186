/*
 * Holds size, free-space, log, backup and compatibility figures for one database and reports
 * per-property errors through IDataErrorInfo. The indexer and IsValid both go through
 * GetValidationError. It sends only names listed in ValidatedProperties to a per-property check,
 * so DbPath, UnallocatedSpace and Backup are never checked. The static factory fills every
 * property except DbPath, which stays null.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;

namespace DbControl.Model
{
    public class DbPropertiesObject : IDataErrorInfo
    {
        public string DbName { get; set; }
        public string DbPath { get; set; }
        public double DbSize { get; set; }
        public double FreeSpace { get; set; }
        public double UnallocatedSpace { get; set; }
        public double LogSize { get; set; }
        public DateTime? Backup { get; set; }
        public string Compatibility { get; set; }

        /// <summary>
        /// Values are stored exactly as given; the factory does no unit conversion or checking of
        /// its own.
        /// </summary>
        public static DbPropertiesObject CreateDbPropertiesObject(string dbName, double dbSize, double freeSpace, double unallocatedSpace, double logSize, DateTime? backup, string compatibility)
        {
            return new DbPropertiesObject
            {
                DbName = dbName, DbSize = dbSize, FreeSpace = freeSpace, UnallocatedSpace = unallocatedSpace, 
                LogSize = logSize, Backup = backup, Compatibility = compatibility
            };
        }

        #region Validation
        public DbPropertiesObject()
        {
        }

        string IDataErrorInfo.Error
        {
            // The object-level error is always null, so a bound view sees only the per-property
            // errors from the indexer.
            get { return null; }
        }

        string IDataErrorInfo.this[string propertyname]
        {
            get { return GetValidationError(propertyname); }
        }

        /// <summary>
        /// Names must match the switch cases in GetValidationError exactly. A name listed here
        /// without a case reaches Debug.Fail, and a property left out of the list is reported as
        /// error-free.
        /// </summary>
        private static readonly string[] ValidatedProperties =
        {
            "DbName", "DbSize", "FreeSpace", "LogSize", "Compatibility"
        };
        /// <summary>
        /// Stops at the first listed property whose check returns non-null, so the result is false
        /// as soon as any one check fails.
        /// </summary>
        public bool IsValid
        {
            get
            {
                foreach (string propertyName in ValidatedProperties)
                {
                    if (GetValidationError(propertyName) != null)
                    {
                        return false;
                    }
                }
                return true;
            }
        }
        private string GetValidationError(string propertyName)
        {
            // Unlisted names, including any property name a binding asks about, return null before
            // the switch, so the default branch runs only if this list and the cases drift apart.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0) return null;

            string error = null;
            switch (propertyName)
            {
                case "DbName":
                    error = this.ValidateDbName();
                    break;
                case "DbSize":
                    error = this.ValidateDbSize();
                    break;
                case "FreeSpace":
                    error = this.ValidateFreeSpace();
                    break;
                case "LogSize":
                    error = this.ValidateLogSize();
                    break;
                case "Compatibility":
                    error = this.ValidateCompatibility();
                    break;
                default:
                    Debug.Fail("Unexpected property being validated on DbObject: " + propertyName);
                    break;
            }
            return error;
        }

        private string ValidateDbName()
        {
            if (IsStringMissing(DbName))
            {
                return null;
            }
            return null;
        }

        private string ValidateDbSize()
        {
            if (IsNegative(DbSize))
            {
                return null;
            }
            return null;
        }

        private string ValidateFreeSpace()
        {
            if (IsNegative(FreeSpace))
            {
                return null;
            }
            return null;
        }

        private string ValidateLogSize()
        {
            if (IsNegative(LogSize))
            {
                return null;
            }
            return null;
        }

        private string ValidateCompatibility()
        {
            if (IsStringMissing(Compatibility))
            {
                return null;
            }
            return null;
        }

        //Following methods are common validation logic
        private static bool IsStringMissing(string value)
        {
            // Whitespace-only text counts as missing: "   " trims to empty and returns true, as do
            // null and "".
            return string.IsNullOrEmpty(value) || value.Trim() == string.Empty;
        }

        private static bool IsNegative(double value)
        {
            // Zero is not negative, so 0 gives false; NaN also gives false, since any comparison
            // with NaN is false.
            return value < 0;
        }
        #endregion
    }
}
