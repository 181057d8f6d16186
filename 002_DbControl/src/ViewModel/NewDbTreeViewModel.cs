/*
 * Lets the user create or update a database by running a tree of script modules against a chosen
 * SQL Server, or build a separate persistance database from two fixed scripts. Picking a server
 * loads that server's databases and rebuilds two connection string builders: one with no catalog
 * for the step that creates the database, and one whose catalog follows DbName for every other
 * step. On execute, the user's fields become placeholder parameters and connection strings, which
 * are pushed down to every tree item before the selected item runs. Property changes from the tree
 * items come back through one handler, which tracks the busy state and the selection. When a batch
 * result arrives, that handler records any new database, then marks failed or warned items from
 * the collected log and shows a result window.
 */
using DbControl.DataAccess;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Collections.ObjectModel;
using System.ComponentModel;
using DbControl.Model;
using DbControl.LangResource;
using System.Collections.Generic;

namespace DbControl.ViewModel
    {
    public class NewDbTreeViewModel : WorkspaceViewModel
        {

        #region _Fields_

        /// <summary>
        /// Root tree item wrapping the module tree's root; it is the default SelectedModel, so
        /// running without picking a node executes the whole tree.
        /// </summary>
        private readonly TreeItemViewModel _rootPerson;
        private readonly ModuleTree _modTree;
        /// <summary>
        /// Supplies the server list and the line list, and is saved to XML after a database is
        /// created successfully.
        /// </summary>
        private readonly FactoryModel _factoryModel;
        private readonly DbObjectRepository _dbObjectRepository;
        /// <summary>
        /// Source of every known database; GetDatabases filters it by the selected server's data
        /// source.
        /// </summary>
        private readonly AllDbObjectsViewModel _allDbObjectsVM;
        private RelayCommand _executeCommand;
        private RelayCommand _stopCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _viewCommand;
        private RelayCommand _persistanceCommand;
        #endregion

        #region _Properties_

        /// <summary>
        /// Holds only the root item, so a tree control bound to it shows the module tree under one
        /// top node.
        /// </summary>
        private readonly ObservableCollection<TreeItemViewModel> _firstGeneration;
        public ObservableCollection<TreeItemViewModel> FirstGeneration
            {
            get { return _firstGeneration; }
            }

        /// <summary>
        /// The item that Execute and Stop act on; the IsSelected handler does not change it while a
        /// run is busy, so Stop always targets the running item.
        /// </summary>
        private TreeItemViewModel selectedModel;
        public TreeItemViewModel SelectedModel
            {
            get { return selectedModel; }
            set
                {
                selectedModel = value;
                OnPropertyChanged("SelectedModel");
                }
            }

        /// <summary>
        /// The item whose script View shows; unlike SelectedModel it follows the tree selection
        /// even during a run.
        /// </summary>
        private TreeItemViewModel selectedView;
        public TreeItemViewModel SelectedView
            {
            get { return selectedView; }
            set
                {
                selectedView = value;
                OnPropertyChanged("SelectedView");
                }
            }

        /// <summary>
        /// Tree built on demand by PersistanceDb; the BatchResult handler uses it instead of the
        /// root tree when BoolPersistance is set.
        /// </summary>
        private TreeItemViewModel persistanceModel;
        public TreeItemViewModel PersistanceModel
            {
            get { return persistanceModel; }
            set
                {
                persistanceModel = value;
                OnPropertyChanged("PersistanceModel");
                }
            }

        /// <summary>
        /// Server-level builder with no InitialCatalog, given only to items whose Instance is
        /// "CreateDatabase", because the target database does not exist yet when that step runs.
        /// </summary>
        private SqlConnectionStringBuilder SqlConBuilder;
        /// <summary>
        /// Database-level builder; its InitialCatalog is kept equal to DbName by the DbName setter
        /// and set again by SelectedDatabase.
        /// </summary>
        private SqlConnectionStringBuilder SqlConBuilderDb;

        /// <summary>
        /// Placeholder table built by FillParameterList; the same instance is handed to every tree
        /// item, so it is replaced and handed out again before each run.
        /// </summary>
        private SortedList<string, string> Parameters;
        private bool isBgwBusy;
        private bool boolCreate;
        private bool boolUpdate;
        private bool boolPersistance;

        private FILine selectedLine;
        private FISqlServer selectedServer;
        private ObservableCollection<DbObjectViewModel> databases;
        private DbObjectViewModel selectedDatabase;

        private string dbName;
        private string dbPath;
        private string loginName;
        private string loginPwd;
        private bool newLogin;
        private bool overwritePW;

        public override string DisplayName
            {
            get
                {
                return base.DisplayName;
                }
            protected set
                {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
                }
            }

        /// <summary>
        /// Collects the messages routed from UiResult in OnSqlMessageText; each run clears it
        /// first, so the result window shows only that run.
        /// </summary>
        private InfoLog infoLog = new InfoLog();
        /// <summary>
        /// Passed to the scripts as the {DefLanguage} parameter; nothing in this class changes it.
        /// </summary>
        private string defLanguage = "English";

        #endregion

        #region _Methods_

        /// <summary>
        /// Creates a new TreeViewModel and sets up all needed connections.
        /// </summary>
        /// <param name="modTree"></param>
        /// <param name="factoryModel"></param>
        /// <param name="dbObjectRepository"></param>
        public NewDbTreeViewModel(AllDbObjectsViewModel allDbObjectsVM, ModuleTree modTree, FactoryModel factoryModel, DbObjectRepository dbObjectRepository)
            {
            // Sets the tab title from the current culture's resources; UpdateLanguage repeats this
            // when the culture changes.
            this.DisplayName = LangResource.LangResource.NewDbTab;

            // Subscribes to UiResult messages for the life of this view model, so script output
            // reaches infoLog.
            UiResult.AttachMessageMonitor(OnSqlMessageText);

            _factoryModel = factoryModel;
            _dbObjectRepository = dbObjectRepository;
            _allDbObjectsVM = allDbObjectsVM;

            _modTree = modTree;
            _rootPerson = new TreeItemViewModel("", modTree.Root);
            // The root is subscribed here on its own because AddPropertyChanged walks only the
            // children.
            _rootPerson.PropertyChanged += OnPersonViewModelPropertyChanged;

            SelectedModel = _rootPerson;

            AddPropertyChanged(_rootPerson.Children);

            _firstGeneration = new ObservableCollection<TreeItemViewModel>(new[] { _rootPerson });

            // Both builders must exist before BoolCreate is set below, since its defaults go
            // through the DbName setter, which writes into SqlConBuilderDb.
            SqlConBuilder = new SqlConnectionStringBuilder();
            SqlConBuilderDb = new SqlConnectionStringBuilder();

            // Starts in create mode, which fills the default name, path and login fields.
            BoolCreate = true;

            }

        /// <summary>
        /// True while a tree item reports CancelEnabled; it is cleared when a BatchResult arrives.
        /// </summary>
        public bool IsBgwBusy
            {
            get { return isBgwBusy; }
            set
                {
                isBgwBusy = value;
                OnPropertyChanged("IsBgwBusy");
                }
            }

        /// <summary>
        /// Control for the creation of databases
        /// </summary>
        public bool BoolCreate
            {
            get { return boolCreate; }
            set
                {
                // Setting this to false only stores the flag; the field values filled in by an
                // earlier mode are kept.
                boolCreate = value;
                if (value)
                    {
                    DbName = "QuavoriaData_ProdDb";
                    DbPath = "D:\\Database\\QuavoriaData\\";
                    NewLogin = true;
                    OverwritePW = false;
                    LoginName = "PeldanoDb";
                    LoginPwd = "<LoginPassword>";
                    }
                OnPropertyChanged("BoolCreate");
                }
            }
        /// <summary>
        /// Control for the updating of existing databases
        /// </summary>
        public bool BoolUpdate
            {
            get { return boolUpdate; }
            set
                {
                boolUpdate = value;
                if (value)
                    {
                    if (SelectedDatabase != null)
                        {
                        // Without a selected database the name and path stay as they were, so an
                        // update can target a typed name.
                        DbName = SelectedDatabase.Name;
                        DbPath = SelectedDatabase.Properties.DbPath;
                        }
                    // Update mode assumes the login already exists, so no login is created and no
                    // password is overwritten.
                    NewLogin = false;
                    OverwritePW = false;
                    }
                OnPropertyChanged("BoolUpdate");
                }
            }
        /// <summary>
        /// Control for the update of the persistance database
        /// </summary>
        public bool BoolPersistance
            {
            get { return boolPersistance; }
            set
                {
                // Like the other mode flags, this does not clear BoolCreate or BoolUpdate; Execute
                // checks BoolPersistance first, so it takes precedence there.
                boolPersistance = value;
                if (value)
                    {
                    DbName = "AceWebPersistance";
                    DbPath = "D:\\Database\\QuavoriaAdmin\\";
                    NewLogin = false;
                    OverwritePW = false;
                    }
                OnPropertyChanged("BoolPersistance");
                }
            }
        /// <summary>
        /// All servers defined in the database.xml
        /// </summary>
        public List<FISqlServer> Servers
            {
            // Read from the factory model on every access.
            get { return _factoryModel.GetSqlServer(); }
            }
        /// <summary>
        /// All Lines for the selected server device
        /// </summary>
        public ObservableCollection<FILine> Lines
            {
            get { return _factoryModel.Lines; }
            }
        /// <summary>
        /// The selected line for the selected server device. This property is only changed in use if a new database is created
        /// otherwise it is necessary to get it from the connected server device.
        /// </summary>
        public FILine SelectedLine
            {
            get { return selectedLine; }
            set
                {
                // Null and repeated values are ignored, so the current line is never cleared
                // through this setter.
                if (value == selectedLine || value == null) return;
                selectedLine = value;
                OnPropertyChanged("SelectedLine");
                }
            }
        /// <summary>
        /// The sql-server which is selected by the user, databases ore automatically load for this server.
        /// </summary>
        public FISqlServer SelectedServer
            {
            get { return selectedServer; }
            set
                {
                // Null and the same server are ignored, so reselecting a server neither reloads
                // the databases nor resets the builders.
                if (value == selectedServer || value == null) return;
                selectedServer = value;

                GetDatabases();

                // New builders drop the credentials and catalog of the previous server before the
                // new settings are applied.
                SqlConBuilder = new SqlConnectionStringBuilder();
                SqlConBuilderDb = new SqlConnectionStringBuilder();
                // The database builder starts at the current DbName; DbName's setter keeps it in
                // step from then on.
                SqlConBuilderDb.InitialCatalog = DbName;
                SqlConBuilder.DataSource = selectedServer.DataSource;
                SqlConBuilderDb.DataSource = selectedServer.DataSource;

                // With SQL authentication, only the credentials the server entry provides are
                // copied; a null user or password leaves that key unset.
                if (!selectedServer.IntegratedSecurity)
                    {
                    if (selectedServer.Password != null)
                        SqlConBuilder.Password = selectedServer.Password;
                    if (selectedServer.UserId != null)
                        SqlConBuilder.UserID = selectedServer.UserId;
                    if (selectedServer.Password != null)
                        SqlConBuilderDb.Password = selectedServer.Password;
                    if (selectedServer.UserId != null)
                        SqlConBuilderDb.UserID = selectedServer.UserId;
                    }
                else
                    {
                    SqlConBuilder.IntegratedSecurity = true;
                    SqlConBuilderDb.IntegratedSecurity = true;
                    }

                OnPropertyChanged("SelectedServer");
                }
            }
        /// <summary>
        /// All available databases for the selected server.
        /// </summary>
        public ObservableCollection<DbObjectViewModel> Databases
            {
            get { return databases; }
            set
                {
                // A null or identical collection is ignored; GetDatabases always passes a new
                // instance, so each server change raises the notification.
                if (value == databases || value == null) return;
                databases = value;
                OnPropertyChanged("Databases");
                }
            }
        /// <summary>
        /// The selected database for update.
        /// </summary>
        public DbObjectViewModel SelectedDatabase
            {
            get { return selectedDatabase; }
            set
                {
                if (value == selectedDatabase || value == null) return;
                selectedDatabase = value;

                // Points the database builder at the selected database's catalog straight away;
                // the DbName assignment below then overwrites it with the database's Name.
                SqlConBuilderDb.InitialCatalog = value.InitialCatalog;
                // Single requires exactly one line with the database's line name; LINQ throws if
                // there are none or several.
                SelectedLine = _factoryModel.Lines.Where(n => n.Name == value.Line).Single();

                DbName = value.Name;
                DbPath = value.Properties.DbPath;

                OnPropertyChanged("SelectedDatabase");
                }
            }
        /// <summary>
        /// The name of the database.
        /// </summary>
        public string DbName
            {
            get { return dbName; }
            set
                {
                // Equal values are skipped, so InitialCatalog and listeners change only on a real
                // edit.
                if (value == dbName) return;
                dbName = value;

                // Keeps the database-level connection in step with the name the user types, so
                // update and script steps connect to this catalog.
                SqlConBuilderDb.InitialCatalog = value;

                OnPropertyChanged("DbName");
                }
            }
        /// <summary>
        /// The path to the database.
        /// </summary>
        public string DbPath
            {
            get { return dbPath; }
            set
                {
                if (value == dbPath) return;
                dbPath = value;

                OnPropertyChanged("DbPath");
                }
            }
        /// <summary>
        /// The login name of the new database.
        /// </summary>
        public string LoginName
            {
            get { return loginName; }
            set
                {
                if (value == loginName) return;
                loginName = value;

                OnPropertyChanged("LoginName");
                }
            }
        /// <summary>
        /// The password of the new database.
        /// </summary>
        public string LoginPwd
            {
            get { return loginPwd; }
            set
                {
                if (value == loginPwd) return;
                loginPwd = value;

                OnPropertyChanged("LoginPwd");
                }
            }
        /// <summary>
        /// TRUE: Login does not exist on the server and has to be created. The database can't be created without the login.
        /// FALSE: The login to the server already exists. It is assigned to the database in if it is used in the DbProperties.xml
        /// </summary>
        public bool NewLogin
            {
            get { return newLogin; }
            set
                {
                if (value == newLogin) return;
                newLogin = value;

                OnPropertyChanged("NewLogin");
                }
            }
        /// <summary>
        /// TRUE: An existing password is overwritten with the newly assigned one. Works only in combination with BoolNewLogin.
        /// FALSE: A new login with the new name well be created, instead of overwriting the old one.
        /// </summary>
        public bool OverwritePW
            {
            get { return overwritePW; }
            set
                {
                if (value == overwritePW) return;
                overwritePW = value;

                OnPropertyChanged("OverwritePW");
                }
            }

        /// <summary>
        /// Updates the display name if the user changes the culture.
        /// </summary>
        public override void UpdateLanguage()
            {
            // Only the tab title is refreshed here.
            this.DisplayName = LangResource.LangResource.NewDbTab;
            }

        #region _Commands_

        /// <summary>
        /// Execute Button: executes the selected module(s).
        /// </summary>
        public ICommand ExecuteCommand
            {
            get
                {
                if (_executeCommand == null)
                    {
                    // Each command is created once on first access and then reused, so bindings
                    // always get the same instance.
                    _executeCommand = new RelayCommand(param => this.Execute());
                    }
                return _executeCommand;
                }
            }
        /// <summary>
        /// Stop Button: stops the selected module(s).
        /// </summary>
        public ICommand StopCommand
            {
            get
                {
                if (_stopCommand == null)
                    {
                    _stopCommand = new RelayCommand(param => this.Stop());
                    }
                return _stopCommand;
                }
            }
        /// <summary>
        /// Save Button: saves all changes including the currently loaded XML.
        /// </summary>
        public ICommand SaveCommand
            {
            get
                {
                if (_saveCommand == null)
                    {
                    _saveCommand = new RelayCommand(param => this.Save());
                    }
                return _saveCommand;
                }
            }
        /// <summary>
        /// View Button: Show a selected Script.
        /// </summary>
        public ICommand ViewCommand
            {
            get
                {
                if (_viewCommand == null)
                    {
                    _viewCommand = new RelayCommand(param => this.View());
                    }
                return _viewCommand;
                }
            }
        /// <summary>
        /// Update the presistance database
        /// </summary>
        public ICommand PersistanceCommand
            {
            get
                {
                if (_persistanceCommand == null)
                    {
                    _persistanceCommand = new RelayCommand(param => this.PersistanceDb());
                    }
                return _persistanceCommand;
                }
            }
        /// <summary>
        /// Gets all Databases from the selected server.
        /// </summary>
        private void GetDatabases()
            {
            // Filters by exact data source text; for example, a server whose DataSource is
            // "SRV\SQL" lists only databases whose DataSource is also "SRV\SQL".
            Databases = new ObservableCollection<DbObjectViewModel>(_allDbObjectsVM.AllDbObjects.Where(c => c.DataSource == this.SelectedServer.DataSource).ToList<DbObjectViewModel>());
            }
        /// <summary>
        /// Catches the Log messages escaped by UIResult and converts them into InfoItems
        /// </summary>
        /// <param name="errorId"></param>
        /// <param name="infoLogMessage"></param>
        /// <param name="style"></param>
        private void OnSqlMessageText(byte errorId, string infoLogMessage, UiResult.eType style)
            {
            // Empty messages are dropped.
            if (infoLogMessage != "")
                {
                // The second argument is the segment between the first and second colon, trimmed;
                // for "Error: Script1: failed" it is "Script1".
                string[] content = infoLogMessage.Split(':');
                infoLog.PrintToLog(infoLogMessage, content[1].Trim(), style);
                }
            }
        /// <summary>
        /// Propagates the Error to the parent objects
        /// </summary>
        /// <param name="pvmList"></param>
        /// <param name="errorList"></param>
        private void PropagateErrors(ReadOnlyCollection<TreeItemViewModel> pvmList, ObservableCollection<InfoItem> errorList)
            {
            // Depth-first walk over the subtree; an item is flagged when an error's Script equals
            // its script file name without extension, so the Path
            // "ProdDb\PersistanceDb\CreatePersistanceTables.sql" matches the Script
            // "CreatePersistanceTables".
            foreach (TreeItemViewModel dbvm in pvmList)
                {
                if (errorList.Any(n => n.Script == Path.GetFileNameWithoutExtension(dbvm.Path)))
                    dbvm.HasFailed = true;
                if (dbvm.Children.Count != 0)
                    PropagateErrors(dbvm.Children, errorList);
                }
            }
        /// <summary>
        /// Propagates the Warning to the parent objects
        /// </summary>
        /// <param name="pvmList"></param>
        /// <param name="warningList"></param>
        private void PropagateWarnings(ReadOnlyCollection<TreeItemViewModel> pvmList, ObservableCollection<InfoItem> warningList)
            {
            // Same walk and name matching as PropagateErrors, but it sets CausedWarning.
            foreach (TreeItemViewModel dbvm in pvmList)
                {
                if (warningList.Any(n => n.Script == Path.GetFileNameWithoutExtension(dbvm.Path)))
                    dbvm.CausedWarning = true;
                if (dbvm.Children.Count != 0)
                    PropagateWarnings(dbvm.Children, warningList);
                }
            }
        /// <summary>
        /// Propagates the selected Db ConnectionString to the child objects.
        /// </summary>
        /// <param name="pvmList"></param>
        private void PropagateConString(ReadOnlyCollection<TreeItemViewModel> pvmList)
            {
            foreach (TreeItemViewModel dbvm in pvmList)
                {
                // Only items whose Instance is "CreateDatabase" get the server-level string; all
                // others, batch containers included, get the string with the catalog.
                if (dbvm.Instance == "CreateDatabase")
                    dbvm.ConString = SqlConBuilder.ConnectionString;
                else
                    dbvm.ConString = SqlConBuilderDb.ConnectionString;

                if (dbvm.Children.Count != 0)
                    PropagateConString(dbvm.Children);
                }
            }
        /// <summary>
        /// Propagates the Parameters so that the Parameters converter of each TreeItemVM is filled. 
        /// </summary>
        /// <param name="pvmList"></param>
        private void PropagateParameters(ReadOnlyCollection<TreeItemViewModel> pvmList)
            {
            // Every item receives the same list reference, not a copy.
            foreach (TreeItemViewModel dbvm in pvmList)
                {
                dbvm.Parameters = Parameters;
                if (dbvm.Children.Count != 0)
                    PropagateParameters(dbvm.Children);
                }
            }
        /// <summary>
        /// Fills the parameter list with the Control settings user input.
        /// </summary>
        private void FillParameterList()
            {
            // Appends a trailing backslash through the DbPath setter, so "X:\Data" becomes
            // "X:\Data\" and the UI shows the change; an empty or null path is left alone.
            if (!string.IsNullOrEmpty(DbPath))
                {
                if (!DbPath.Last().Equals('\\'))
                    DbPath += "\\";
                }
            // A fresh list each call, so Add never meets a duplicate key; the two booleans are
            // stored as "True" or "False".
            Parameters = new SortedList<string, string>();
            Parameters.Add("{DbName}", DbName);
            Parameters.Add("{DbPath}", DbPath);
            Parameters.Add("{LoginName}", LoginName);
            Parameters.Add("{LoginPwd}", LoginPwd);
            Parameters.Add("{DefLanguage}", defLanguage);
            Parameters.Add("{NewLogin}", NewLogin.ToString());
            Parameters.Add("{OverwritePwd}", OverwritePW.ToString());
            }
        /// <summary>
        /// Updates the Persistance database
        /// </summary>
        private void PersistanceDb()
            {
            // Clears the log before the run, so the result window and the error marks reflect this
            // run only.
            if (infoLog.Log.Count != 0) infoLog.Log.Clear();
            // Needs a server and a catalog; DbName feeds the catalog, so it runs against whatever
            // name is currently entered, whatever the mode.
            if (!string.IsNullOrEmpty(SqlConBuilderDb.DataSource) & !string.IsNullOrEmpty(SqlConBuilderDb.InitialCatalog))
                {
                // Builds an in-memory two-step batch; the first step's Instance "CreateDatabase"
                // makes PropagateConString give it the server-level connection, and the second
                // runs with the catalog.
                Module batch = new Module();
                batch.Class = "BatchModule";
                batch.BatchActive = true;
                Module mod = new Module();
                mod.Class = "ExecSqlScript";
                mod.Instance = "CreateDatabase";
                mod.BatchActive = true;
                mod.Path = "ProdDb\\PersistanceDb\\CreatePersistanceDb.sql";
                Module mod2 = new Module();
                mod2.Class = "ExecSqlScript";
                mod2.Instance = "CreateTables";
                mod2.BatchActive = true;
                mod2.Path = "ProdDb\\PersistanceDb\\CreatePersistanceTables.sql";
                batch.SubModules.Add(mod);
                batch.SubModules.Add(mod2);

                PersistanceModel = new TreeItemViewModel("", batch);
                FillParameterList();
                // Parameters and connection strings must reach the children before Execute,
                // because the scripts run with whatever values the items hold at that moment.
                PropagateParameters(PersistanceModel.Children);
                PropagateConString(PersistanceModel.Children);
                // Each call builds a new tree and subscribes the shared handler to its root, so
                // its CancelEnabled and BatchResult changes are processed.
                PersistanceModel.PropertyChanged += OnPersonViewModelPropertyChanged;
                PersistanceModel.Execute(false);
                }
            else
                UiMessage.Display(LangResource.LangResource.NewDbPersistanceDbSelect, "", UiMessage.eType.Info);
            }
        /// <summary>
        /// Depending on the control element the database is created or updated
        /// </summary>
        private void Execute()
            {
            if (infoLog.Log.Count != 0) infoLog.Log.Clear();
            // Persistance mode is checked first, then create, then update; if both create and
            // update were set, create wins.
            if (!BoolPersistance)
                {
                if (BoolCreate)
                    {
                    // Create needs a server and a line; the line is used afterwards to record the
                    // new database.
                    if (!string.IsNullOrEmpty(SqlConBuilderDb.DataSource) & SelectedLine != null)
                        {
                        // The existence check uses the server-level connection, because the
                        // database-level one would point at the catalog being tested.
                        if (SqlDbObjectsAccess.DatabaseExists(SqlConBuilder.ConnectionString, DbName) && BoolCreate == true)
                            {
                            MessageBoxResult viewMessage = MessageBox.Show(LangResource.LangResource.NewDbMsgDbExists, "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                            // Stops without running anything, so an existing database is never
                            // overwritten by create mode.
                            return;
                            }
                        else
                            {
                            // The order matters: the list is rebuilt first, then every item in the
                            // root tree gets it and its connection string, and only then does the
                            // selected item run.
                            FillParameterList();
                            PropagateParameters(_rootPerson.Children);
                            PropagateConString(_rootPerson.Children);

                            // SelectedModel starts as the root, so without a narrower selection
                            // the whole tree runs.
                            if (SelectedModel != null)
                                {
                                SelectedModel.Execute(false);
                                }
                            else
                                UiMessage.Display(LangResource.LangResource.NewDbModSelect, "", UiMessage.eType.Info);
                            }
                        }
                    else
                        UiMessage.Display(LangResource.LangResource.NewDbLineSelect, "", UiMessage.eType.Info);

                    }
                else if (BoolUpdate)
                    {
                    // Update needs a server and a catalog, which comes either from the selected
                    // database or from the typed DbName.
                    if (!string.IsNullOrEmpty(SqlConBuilderDb.DataSource) & !string.IsNullOrEmpty(SqlConBuilderDb.InitialCatalog))
                        {
                        FillParameterList();
                        PropagateParameters(_rootPerson.Children);
                        PropagateConString(_rootPerson.Children);
                        if (SelectedModel != null)
                            {
                            SelectedModel.Execute(false);
                            }
                        else
                            UiMessage.Display(LangResource.LangResource.NewDbModSelect, "", UiMessage.eType.Info);
                        }
                    else
                        UiMessage.Display(LangResource.LangResource.NewDbServerSelect, "", UiMessage.eType.Info);
                    }
                }
            else
                UiMessage.Display(LangResource.LangResource.NewDbPersistanceSelect, "", UiMessage.eType.Info);
            }
        /// <summary>
        /// Stops the actual execution of a Database Controller task
        /// </summary>
        private void Stop()
            {
            // Only the selected item is asked to stop; while a run is busy that is the running
            // item, because selection changes do not replace it.
            if (SelectedModel != null)
                SelectedModel.StopBGW();
            }
        /// <summary>
        /// Saves a Database Controller module XML to disc
        /// </summary>
        private void Save()
            {
            if (_modTree != null)
                {
                // The success message appears only when SaveToXML succeeded; a failure is shown by
                // the serializer.
                try
                    {
                    // Saves the module tree, for example after edits made in the tree.
                    if (_modTree.SaveToXML())
                        UiMessage.Display(LangResource.LangResource.NewDbChangesSuccess, "", UiMessage.eType.Info);
                    }
                catch (Exception)
                    {

                    }
                }
            }
        /// <summary>
        /// Views a Database Controller modul script
        /// </summary>
        private void View()
            {
            // Shows the script of the last selected item, even while another item is running.
            if (SelectedView != null)
                SelectedView.ViewScript();
            }

        /// <summary>
        /// Opens an interface for the user
        /// </summary>
        /// <param name="inputString"></param>
        /// <returns></returns>
        private bool OpenLogin(string inputString)
            {
            LoginWindow login = new LoginWindow(inputString, App.Settings.DeletionPassword);
            login.ShowDialog();
            return (login.boolLogin);
            }

        /// <summary>
        /// Adds a property changed
        /// </summary>
        /// <param name="pvmList"></param>
        private void AddPropertyChanged(ReadOnlyCollection<TreeItemViewModel> pvmList)
            {
            // Recursively subscribes every descendant so that selection, busy state and batch
            // results from any depth reach one handler.
            foreach (TreeItemViewModel dbvm in pvmList)
                {
                dbvm.PropertyChanged += OnPersonViewModelPropertyChanged;
                if (dbvm.Children.Count != 0)
                    AddPropertyChanged(dbvm.Children);
                }
            }
        /// <summary>
        /// Notifies when a property change happens in TreeItemViewModel
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnPersonViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
            {
            // Only the selected item's CancelEnabled drives IsBgwBusy, so nested items changing
            // state do not toggle it.
            if (e.PropertyName == "CancelEnabled")
                {
                TreeItemViewModel treeitem = sender as TreeItemViewModel;
                if (treeitem == SelectedModel)
                    {
                    IsBgwBusy = treeitem.CancelEnabled;
                    }
                }
            if (e.PropertyName == "IsSelected")
                {
                if ((sender as TreeItemViewModel).IsSelected)
                    {
                    try
                        {
                        // While a run is busy, selecting another node only changes SelectedView.
                        if (!IsBgwBusy)
                            SelectedModel = sender as TreeItemViewModel;
                        SelectedView = sender as TreeItemViewModel;
                        }
                    catch(Exception ex)
                        {
                        TreeItemViewModel s = sender as TreeItemViewModel;
                        UiMessage.Display("Error", s.Name + ": " + ex.Message, UiMessage.eType.Error);
                        }
                    }
                }
            // A BatchResult change marks the end of a run; busy is cleared before any window
            // opens, so the UI is released even if later steps fail.
            if (e.PropertyName == "BatchResult")
                {
                bool returnValue = (sender as TreeItemViewModel).BatchResult;
                IsBgwBusy = false;
                if (returnValue)
                    {
                    // On a successful create, the new database is recorded as the selected line's
                    // result database, the factory XML is saved, and a DbObject is added to the
                    // repository and loaded into the list of all databases.
                    if (BoolCreate)
                        {

                        SelectedLine.ResultDb = new FISqlDb(DbName, SelectedLine.Name, SelectedServer);
                        _factoryModel.SaveToXML();

                        DbObject newDb = DbObject.CreateDbObject(SelectedServer.DataSource, DbName, SelectedLine.Name, QuavoriaDbType.ResultDb, SelectedServer.IntegratedSecurity, SelectedServer.UserId, SelectedServer.Password);
                        _dbObjectRepository.AddDbObject(newDb);
                        _allDbObjectsVM.LoadSingleDb(newDb);
                        }
                    // After a successful update, the selected database's table list is reloaded so
                    // new tables appear; a typed name without a selection has no list to reload.
                    if (BoolUpdate && SelectedDatabase != null)
                        {
                        SelectedDatabase.GetTableList();
                        SelectedDatabase.GetTables();
                        }
                    }
                // Errors take precedence: if the log holds any error, only errors are marked on
                // the tree and the warning branch is skipped.
                if (infoLog.Log.Any(c => c.Type == "Error"))
                    {
                    ObservableCollection<InfoItem> errorList = new ObservableCollection<InfoItem>(infoLog.Log.Where(c => c.Type == "Error").ToList<InfoItem>());
                    // Which tree gets the marks depends on the BoolPersistance flag, not on which
                    // tree raised the result.
                    if (BoolPersistance)
                        PropagateErrors(PersistanceModel.Children, errorList);
                    else
                        PropagateErrors(_rootPerson.Children, errorList);
                    // The result window receives the full log, not only the filtered entries, and
                    // is shown modally.
                    ResultWindow resultWindow = new ResultWindow(LangResource.LangResource.NewDbMsgResultErrors, infoLog.Log);
                    resultWindow.ShowDialog();
                    }
                else if (infoLog.Log.Any(c => c.Type == "Warning"))
                    {
                    ObservableCollection<InfoItem> warningList = new ObservableCollection<InfoItem>(infoLog.Log.Where(c => c.Type == "Warning").ToList<InfoItem>());
                    if (BoolPersistance)
                        PropagateWarnings(PersistanceModel.Children, warningList);
                    else
                        PropagateWarnings(_rootPerson.Children, warningList);
                    ResultWindow resultWindow = new ResultWindow(LangResource.LangResource.NewDbMsgResultWarnings, infoLog.Log);
                    resultWindow.ShowDialog();
                    }
                else
                    {
                    // With no errors or warnings, the success window still lists the whole log.
                    ResultWindow resultWindow = new ResultWindow(LangResource.LangResource.NewDbMsgResultSuccess, infoLog.Log);
                    resultWindow.ShowDialog();
                    }
                }
            }

        #endregion

        #endregion

        }
    } 
