/*
 * Lets the user view and edit the program's folder and file paths in a tab, backed by an AppPaths
 * object loaded from App.Settings. The constructor names the tab and calls GetPaths, which builds
 * the AppPaths from the current settings. Each path property then reads and writes straight
 * through to that object. Validation is delegated to AppPaths through IDataErrorInfo, and
 * SaveCommand is enabled only while AppPaths reports IsValid. Save copies the paths back into
 * App.Settings, derives the SQL scripts folder, writes the settings to XML and informs the user.
 */
using DbControl.Model;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using DbControl.LangResource;

namespace DbControl.ViewModel
{
    /// <summary>
    ///  used to allow user to set paths used by program easily
    /// </summary>
    public class AppPathsViewModel : WorkspaceViewModel, IDataErrorInfo
    {
        #region Fields

        /// <summary>
        /// Holds the paths being edited. Every path property dereferences it, so GetPaths must set
        /// it before any binding reads them.
        /// </summary>
        private AppPaths apObject;
        /// <summary>
        /// Created on the first read of SaveCommand and reused afterwards.
        /// </summary>
        private RelayCommand _saveCommand;

        #endregion
        #region Constructors

        public AppPathsViewModel()
        {
            // DisplayName is set here so the tab header has its localized text, and UpdateLanguage
            // repeats this step when the language changes.
            DisplayName = LangResource.LangResource.AppPathsTab;
            //Get the paths from the application settings
            GetPaths();
        }

        #endregion
        #region ModelView_Properties

        /// <summary>
        /// AppPaths representation object
        /// </summary>
        public AppPaths ApObject
        {
            get { return apObject; }
            set 
            {
                apObject = value;
                OnPropertyChanged("ApObject");
            }
        }

        public override string DisplayName {
            get {
                return base.DisplayName;
            }

            // Raises the notification as well as storing the value, so a bound tab header
            // refreshes when UpdateLanguage assigns a new name.
            protected set {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }
        #region MainWindow


        /// <summary>
        ///  ApObject.QuavoriaSoftwareRoot is a property of ApObject.
        ///  This property sets value of class QuavoriaSoftwareRoot with value of |value|. If |value| is different from original value in instance ApObject.
        ///  OnPropertyChanged sets name of property of AppPaths object and triggers event on.
        /// </summary>
        public string QuavoriaSoftwareRoot
        {
            get { return ApObject.QuavoriaSoftwareRoot; }
            set
            {
                // Returning on an unchanged value avoids a redundant PropertyChanged. Each path
                // property below uses the same guard.
                if (value == ApObject.QuavoriaSoftwareRoot)
                    return;
                ApObject.QuavoriaSoftwareRoot = value;
                OnPropertyChanged("QuavoriaSoftwareRoot");
            }
        }

        public string FactoryDataFile
        {
            get { return ApObject.FactoryDataFile; }
            set
            {
                if (value == ApObject.FactoryDataFile)
                    return;
                ApObject.FactoryDataFile = value;
                OnPropertyChanged("FactoryDataFile");
            }
        }

        public string CleanupDbPath
        {
            get { return ApObject.CleanupDbPath; }
            set
            {
                if (value == ApObject.CleanupDbPath)
                    return;
                ApObject.CleanupDbPath = value;
                OnPropertyChanged("CleanupDbPath");
            }
        }

        public string DbControlStartupPath
        {
            get { return ApObject.DbControlStartupPath; }
            set
            {
                if (value == ApObject.DbControlStartupPath)
                    return;
                ApObject.DbControlStartupPath = value;
                OnPropertyChanged("DbControlStartupPath");
            }
        }
        #endregion
        #region ManageFilesWindow

        public string ManageFilesPath
        {
            get { return ApObject.ManageFilesPath; }
            set
            {
                if (value == ApObject.ManageFilesPath)
                    return;
                ApObject.ManageFilesPath = value;
                OnPropertyChanged("ManageFilesPath");
            }
        }

        public string ManageFilesStartupPath
        {
            get { return ApObject.ManageFilesStartupPath; }
            set
            {
                if (value == ApObject.ManageFilesStartupPath)
                    return;
                ApObject.ManageFilesStartupPath = value;
                OnPropertyChanged("ManageFilesStartupPath");
            }
        }
        #endregion

        #endregion
        #region Commands

        /// <summary>
        /// Returns instance of RelayCommand that calls method Save() while the paths are valid
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null){
                    // The second lambda is the can-execute check. It asks ApObject.IsValid each
                    // time WPF requeries, and the IDataErrorInfo indexer below triggers that
                    // requery.
                    _saveCommand = new RelayCommand(param => this.Save(), param => ApObject.IsValid);
                }
                return _saveCommand;
            }
        }

        /// <summary>
        /// Save does not check validity itself; it relies on SaveCommand being disabled while
        /// ApObject is invalid.
        /// </summary>
        public void Save()
        {
            App.Settings.QuavoriaSoftwareRoot = ApObject.QuavoriaSoftwareRoot;
            App.Settings.FactoryDataFile = ApObject.FactoryDataFile;
            App.Settings.CleanupDbPath = ApObject.CleanupDbPath;
            App.Settings.DbControlStartupPath = ApObject.DbControlStartupPath;
            // The scripts folder is built by plain string concatenation, so the startup path needs
            // a trailing backslash: C:\Db\ gives C:\Db\SqlScripts\, while C:\Db gives
            // C:\DbSqlScripts\.
            App.Settings.SqlScripts = ApObject.DbControlStartupPath + @"SqlScripts\";
            App.Settings.ManageFilesPath = ApObject.ManageFilesPath;
            App.Settings.ManageFilesStartupPath = ApObject.ManageFilesStartupPath;
            // The write happens only after every settings field is assigned, and the success
            // message follows it.
            App.Settings.SaveToXML();

            UiMessage.Display(LangResource.LangResource.AppPathsChangesSuccess, "", UiMessage.eType.Info);
        }

        public void GetPaths()
        {
            // Replaces ApObject with a new AppPaths built from the stored settings, so any unsaved
            // edits are dropped.
            ApObject = AppPaths.CreateAppPath(App.Settings.QuavoriaSoftwareRoot,
                                                App.Settings.FactoryDataFile,
                                                App.Settings.CleanupDbPath,
                                                App.Settings.DbControlStartupPath,
                                                App.Settings.ManageFilesPath,
                                                App.Settings.ManageFilesStartupPath);


        }

        public override void UpdateLanguage()
        {
            DisplayName = LangResource.LangResource.AppPathsTab;
        }
        #endregion
        #region IDataErrorInfo

        string IDataErrorInfo.Error{
            // Object-level error text comes straight from AppPaths.
            get { return ((IDataErrorInfo)ApObject).Error; }
        }

        string IDataErrorInfo.this[string propertyName]{
            get {
                string result = null;
                // Per-property rules live in AppPaths; this view model adds none of its own.
                result = ((IDataErrorInfo)ApObject)[propertyName];
                //Ensures each time you select a file the Save button gets updated
                CommandManager.InvalidateRequerySuggested();
                return result;
            }
        }
       
        #endregion
    }
}
