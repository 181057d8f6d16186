/*
 * Holds the tool's paths as plain get/set properties and reports their validation errors to WPF
 * bindings through IDataErrorInfo. The binding indexer and IsValid both call GetValidationError,
 * which first checks the name against ValidatedProperties and then dispatches to a validator for
 * that property. Because the constructor is protected, callers build instances through the two
 * static factories.
 */
using System;
using System.Windows;
using System.ComponentModel;
using System.Diagnostics;
using DbControl.LangResource;

namespace DbControl.Model
{
    /// <summary>
    /// Path settings for the tool, with validation exposed to WPF bindings through IDataErrorInfo.
    /// Only QuavoriaSoftwareRoot is validated; the other paths take any value, including null.
    /// </summary>
    public class AppPaths : IDataErrorInfo
    {
        #region Field & Property

        // User set path
        private string quavoriaSoftwareRoot;
        private string factoryDataFile;
        private string cleanupDbPath;
        private string dbControlStartupPath;
        private string manageFilesPath;
        private string manageFilesStartupPath;
        private string manageFilesFile;

        #endregion Field & Property

        public string QuavoriaSoftwareRoot
        {
            get 
            { 
                return quavoriaSoftwareRoot; 
            }

            set
            {
                quavoriaSoftwareRoot = value;
            }
        }

        public string FactoryDataFile
        {
            get
            {
                return factoryDataFile;
            }
            set
            {
                factoryDataFile = value;
            }
        }

        public string CleanupDbPath
        {
            get
            {
                return cleanupDbPath;
            }
            set
            {
                cleanupDbPath = value;
            }
        }

        public string DbControlStartupPath
        {
            get
            {
                return dbControlStartupPath;
            }
            set
            {
                dbControlStartupPath = value;
            }
        }

        public string ManageFilesPath
        {
            get
            {
                return manageFilesPath;
            }
            set
            {
                manageFilesPath = value;
            }
        }

        public string ManageFilesStartupPath
        {
            get
            {
                return manageFilesStartupPath;
            }
            set
            {
                manageFilesStartupPath = value;
            }
        }

        public string ManageFilesFile
        {
            get
            {
                return manageFilesFile;
            }
            set
            {
                manageFilesFile = value;
            }
        }

        public static AppPaths CreateNewAppPath()
        {
            return new AppPaths();
        }

        /// <summary>
        /// The clnupDbStartupPath argument is stored in DbControlStartupPath. No argument sets
        /// ManageFilesFile.
        /// </summary>
        public static AppPaths CreateAppPath(string softwareRoot, string fctFile,
                                            string clnupDbPath, string clnupDbStartupPath,
                                            string mngFilesPath, string mngFilesStartupPath)
        {
            // ManageFilesFile is not assigned here, so it stays null until its setter is called.
            return new AppPaths()
            {
                QuavoriaSoftwareRoot = softwareRoot,
                FactoryDataFile = fctFile,
                CleanupDbPath = clnupDbPath,
                DbControlStartupPath = clnupDbStartupPath,
                ManageFilesPath = mngFilesPath,
                ManageFilesStartupPath = mngFilesStartupPath

            };
        }

        /// <summary>
        /// Being protected, the constructor blocks direct construction, so code outside the class
        /// hierarchy must use CreateNewAppPath or CreateAppPath.
        /// </summary>
        protected AppPaths()
        {
        }

        #region IDataErrorInfo Members

        string IDataErrorInfo.Error
        {
            // Returning null means no object-level error is reported, and bindings show only the
            // per-property messages from the indexer.
            get { return null; }
        }

        string IDataErrorInfo.this[string propertyName]
        {
            get
            {
                // A binding calls this with the name of its bound property. A property that is not
                // validated gets null, which the binding treats as valid.
                return GetValidationError(propertyName);
            }
        }

        #endregion

        #region Validation

        /// <summary>
        /// Returns true if this object has no validation errors.
        /// </summary>
        public bool IsValid
        {
            get
            {
                // ValidatedProperties holds one name, so this returns true exactly when
                // QuavoriaSoftwareRoot is not blank.
                foreach (string property in ValidatedProperties)
                    if (GetValidationError(property) != null)
                        return false;

                return true;
            }
        }

        /// <summary>
        /// Returns the error message for the property with the given name.
        /// </summary>
        /// <param name="propertyName">Name of property</param>
        /// <returns>error message</returns>
        string GetValidationError(string propertyName)
        {
            // This guard lets unlisted names return null before the switch, so the default branch
            // runs only for a name in ValidatedProperties that has no case.
            if (Array.IndexOf(ValidatedProperties, propertyName) < 0)
                return null;

            string error = null;

            switch (propertyName)
            {
                case "QuavoriaSoftwareRoot":
                    error = ValidateSoftwareRoot();
                    break;
                default:
                    // Debug.Fail acts only in debug builds. Otherwise error stays null and the
                    // property counts as valid.
                    Debug.Fail("Unexpected property being validated on AppPaths: " + propertyName);
                    break;
            }

            return error;
        }

        private string ValidateSoftwareRoot()
        {
            if (IsStringMissing(QuavoriaSoftwareRoot))
            {
                // The message comes from the localized resource, so its text depends on the
                // current UI language.
                return LangResource.LangResource.AppPathsValidate;
            }
            return null;
        }

        static bool IsStringMissing(string value)
        {
            // IsNullOrEmpty is checked first, so Trim is never called on null. For example, "   "
            // trims to empty and counts as missing, while " C:\Q " does not.
            return String.IsNullOrEmpty(value) || value.Trim() == String.Empty;
        }

        // Names of all properties that are validated.
        static readonly string[] ValidatedProperties =
        {
            "QuavoriaSoftwareRoot"
        };
        #endregion
    }
}
