/*
 * Drives a shrink/truncate tab: picking a server builds a SqlConnectionStringBuilder, and picking
 * a database sets its catalog. Script modules arranged in a tree from a ModuleTree are then run
 * against that connection. Execute checks that TimeLimitsOfTypes has rows and asks for the
 * password through a login dialog. It then pushes the connection string and a {DbName} parameter
 * down every tree node before starting the selected node. SQL message text reaches
 * OnSqlMessageText, which parses colon-separated fields into unit counters, a countdown and status
 * text, and stops or re-runs modules for some error ids. When a node reports BatchResult, the
 * database's tables are refreshed and the collected log is shown as an error or success window.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Data.SqlClient;
using System.Data;
using System.Windows;
using System.Windows.Data;
using System.Windows.Interop;
using System.Windows.Threading;
using System.Windows.Input;
using DbControl.Model;
using DbControl.LangResource;
using LangRes = DbControl.LangResource.LangResource;

namespace DbControl.ViewModel
{
    public class ShrinkDbTreeViewModel : WorkspaceViewModel
    {
        #region  Fields
        // private values
        private readonly TreeItemViewModel _rootPerson;
        /// <summary>
        /// The module tree the view is built from; Save writes it back through SaveToXML.
        /// </summary>
        private readonly ModuleTree _modTree;
        private readonly FactoryModel _factoryModel;
        private readonly AllDbObjectsViewModel _allDbObjectsVM;
        private readonly ObservableCollection<WorkspaceViewModel> _workspaces;
        /// <summary>
        /// Collects the SQL messages of a run; it is cleared before each run and scanned for Error
        /// entries when a batch finishes.
        /// </summary>
        private InfoLog infoLog = new InfoLog();

        private RelayCommand _executeCommand;
        private RelayCommand _stopCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _viewCommand;
        private RelayCommand _truncateCommand;
        private RelayCommand _viewLimitsCommand;

        private readonly ObservableCollection<TreeItemViewModel> _firstGeneration;
        private string msg, script;
        /// <summary>
        /// SelectedModel is the node that Execute and Stop act on, while selectedView follows every
        /// selection and is used only for viewing scripts.
        /// </summary>
        private TreeItemViewModel selectedModel;
        private TreeItemViewModel executeModel;
        private TreeItemViewModel selectedView;
        private TreeItemViewModel truncateModel;

        /// <summary>
        /// Rebuilt by FillParameterList on each Execute, and the same instance is then handed to
        /// every tree node.
        /// </summary>
        private SortedList<string, string> Parameters;
        /// <summary>
        /// Replaced whenever the server changes, while choosing a database only sets
        /// InitialCatalog, so the database must be chosen after the server.
        /// </summary>
        private SqlConnectionStringBuilder SqlConBuilder;//Connection
        private DispatcherTimer timer;
        private bool boolShrink, boolTruncate;
        private FISqlServer selectedServer;
        private ObservableCollection<DbObjectViewModel> databases;
        private DbObjectViewModel selectedDatabase;
        /// <summary>
        /// unitsTotal starts at 1, and UnitsRest and UnitsCopied are derived from it by the setters
        /// below.
        /// </summary>
        private int unitsTotal = 1, unitsRest, unitsCopied;
        private int durationCopied;
        private TimeSpan durationRest;
        private bool isBgwBusy;

        #endregion

        #region Constructors
        public ShrinkDbTreeViewModel(AllDbObjectsViewModel allDbObjectsVM,
            ModuleTree modTree, FactoryModel factoryModel, ObservableCollection<WorkspaceViewModel> workspaces)
        {
            this.DisplayName = LangResource.LangResource.ShrinkDbTab;
            // Attach SqlMessage event handler
            UiResult.AttachMessageMonitor(this.OnSqlMessageText);
            _workspaces = workspaces;
            _factoryModel = factoryModel;
            _allDbObjectsVM = allDbObjectsVM;
            _modTree = modTree;
            // Create TreeView
            _rootPerson = new TreeItemViewModel("", modTree.Root);
            // Every node's PropertyChanged goes to one handler, which tracks busy state and
            // selection and shows results.
            _rootPerson.PropertyChanged += OnPersonViewModelPropertyChanged;
            // Starting with the root selected means Execute runs the whole tree if the user picks
            // no node.
            SelectedModel = _rootPerson;
            // Recursively subscribes every descendant, so CancelEnabled, IsSelected and
            // BatchResult from any depth reach the handler.
            AddPropertyChanged(_rootPerson.Children);
            // The root is wrapped as the only top-level item so a TreeView can bind to it.
            _firstGeneration = new ObservableCollection<TreeItemViewModel> {_rootPerson};
            // Create SQL connection
            SqlConBuilder = new SqlConnectionStringBuilder();
            // Create Timer
            timer = new DispatcherTimer(DispatcherPriority.Send);
            // Each one-second tick counts DurationRest down; DurationCopied starts and stops the
            // timer.
            timer.Tick += timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 1);
            // Checked Shrink Radio Button
            BoolShrink = true;
        }
        #endregion

        #region PresentaionProperties

        public ObservableCollection<TreeItemViewModel> FirstGeneration
        {
            get { return _firstGeneration; }
        }
        public string Msg
        {
            get { return msg; }
            set { msg = value; OnPropertyChanged("Msg"); }
        }
        public string Script
        {
            get { return script; }
            set { script = value; OnPropertyChanged("Script"); }
        }
        public TreeItemViewModel SelectedModel
        {
            get { return selectedModel; }
            set { selectedModel = value; OnPropertyChanged("SelectedModel"); }
        }
        public TreeItemViewModel ExecuteModel
        {
            get { return executeModel; }
            set { executeModel = value; OnPropertyChanged("ExecuteModel"); }
        }
        public TreeItemViewModel SelectedView
        {
            get { return selectedView; }
            set { selectedView = value; OnPropertyChanged("SelectedView"); }
        }
        public TreeItemViewModel TruncateModel
        {
            get { return truncateModel; }
            set { truncateModel = value; OnPropertyChanged("TruncateModel"); }
        }
        public override string DisplayName
        {
            get { return base.DisplayName; }
            protected set { base.DisplayName = value; OnPropertyChanged("DisplayName"); }
        }
        #endregion

        #region ServerProperties
        public List<FISqlServer> Servers
        {
            // The server list is fetched from the factory on every read.
            get { return _factoryModel.GetSqlServer(); }
        }
        public bool BoolShrink
        {
            get { return boolShrink; }
            set { boolShrink = value; OnPropertyChanged("BoolShrink"); }
        }
        public bool BoolTruncate
        {
            get { return boolTruncate; }
            set { boolTruncate = value; OnPropertyChanged("BoolTruncate"); }
        }
        public FISqlServer SelectedServer
        {
            get { return selectedServer; }
            set
            {
                // Null or the same server is ignored, so clearing the selection keeps the previous
                // connection.
                if (value == selectedServer || value == null) return;
                selectedServer = value;
                // GetDatabases runs after the field is set because it filters by
                // SelectedServer.DataSource.
                GetDatabases();
                // Connection
                SqlConBuilder = new SqlConnectionStringBuilder();
                // The fresh builder drops any earlier InitialCatalog and credentials, so a
                // database must be reselected after every server change.
                SqlConBuilder.DataSource = selectedServer.DataSource;
                if (!selectedServer.IntegratedSecurity)
                {
                    // With SQL authentication, the password and user id are copied only when they
                    // are not null.
                    if (selectedServer.Password != null) SqlConBuilder.Password = selectedServer.Password;
                    if (selectedServer.UserId != null) SqlConBuilder.UserID = selectedServer.UserId;
                }
                else
                {
                    SqlConBuilder.IntegratedSecurity = true;
                }
                OnPropertyChanged("SelectedServer");
            }
        }
        public ObservableCollection<DbObjectViewModel> Databases
        {
            get { return databases; }
            set
            {
                if (value == databases || value == null) return;
                databases = value;
                OnPropertyChanged("Databases");
            }
        }
        public DbObjectViewModel SelectedDatabase
        {
            get { return selectedDatabase; }
            set
            {
                if (value == selectedDatabase || value == null) return;
                selectedDatabase = value;
                // Writes into the current builder, which is why this must follow the server choice
                // that replaces the builder.
                SqlConBuilder.InitialCatalog = value.InitialCatalog;
                OnPropertyChanged("SelectedDatabase");
            }
        }
        #endregion

        #region UnitsOfCopy
        public int UnitsTotal
        {
            get { return unitsTotal; }
            set
            {
                // While nothing has been copied, the rest follows the total; once copying has
                // begun, only UnitsCopied changes the rest.
                if (UnitsCopied == 0) UnitsRest = value;
                unitsTotal = value; OnPropertyChanged("UnitsTotal");
            }
        }
        public int UnitsRest
        {
            get { return unitsRest; }
            set { unitsRest = value; OnPropertyChanged("UnitsRest"); }
        }
        public int UnitsCopied
        {
            get { return unitsCopied; }
            set
            {
                // The rest is clamped at zero: with total 100, copied 30 gives rest 70, and copied
                // 120 gives 0.
                if ((UnitsTotal - value) < 0) UnitsRest = 0; else UnitsRest = UnitsTotal - value;
                unitsCopied = value;
                OnPropertyChanged("UnitsCopied");
            }
        }
        #endregion

        #region Runtime

        public int DurationCopied
        {
            get { return durationCopied; }
            set
            {
                durationCopied = value;
                // The countdown restarts from the reported seconds, e.g. 90 becomes 00:01:30, and
                // the timer runs only for non-zero values.
                DurationRest = new TimeSpan(0, 0, value);
                if (value != 0) timer.Start(); else timer.Stop();
                OnPropertyChanged("DurationCopied");
            }
        }
        public TimeSpan DurationRest
        {
            get { return durationRest; }
            set { durationRest = value; OnPropertyChanged("DurationRest"); }
        }
        /// <summary>
        /// Mirrors CancelEnabled of the selected node; while true, tree selection no longer changes
        /// SelectedModel.
        /// </summary>
        public bool IsBgwBusy
        {
            get { return isBgwBusy; }
            set { isBgwBusy = value; OnPropertyChanged("IsBgwBusy"); }
        }
        #endregion

        #region language

        public override void UpdateLanguage()
        {
            DisplayName = LangResource.LangResource.ShrinkDbTab;
        }
        #endregion
        #region Commands

        public ICommand ExecuteCommand
        {
            get
            {
                if (_executeCommand == null)
                {
                    // Commands are created once on first read and get no can-execute condition, so
                    // each target method does its own checks.
                    _executeCommand = new RelayCommand(param => Execute());
                }
                return _executeCommand;
            }
        }

        public ICommand StopCommand
        {
            get
            {
                if (_stopCommand == null)
                {
                    _stopCommand = new RelayCommand(param => Stop());
                }
                return _stopCommand;
            }
        }
        public ICommand SaveCommand
        {
            get
            {
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(param => Save());
                }
                return _saveCommand;
            }
        }
        public ICommand ViewCommand
        {
            get
            {
                if (_viewCommand == null)
                {
                    _viewCommand = new RelayCommand(param => View());
                }
                return _viewCommand;
            }
        }
        public ICommand TruncateCommand
        {
            get
            {
                if (_truncateCommand == null)
                {
                    _truncateCommand = new RelayCommand(param => TruncateDb());
                }
                return _truncateCommand;
            }
        }

        public ICommand ViewLimitsCommand
        {
            get
            {
                if (_viewLimitsCommand == null)
                {
                    _viewLimitsCommand = new RelayCommand(param => ViewCopyList());
                }
                return _viewLimitsCommand;
            }
        }


        #endregion
        public void ViewCopyList()
        {
            if (SelectedDatabase != null)
            {
                // Only the database selection is checked here; the builder already holds its
                // server and catalog.
                var copyList = SqlDbObjectsAccess.GetDataTable(SqlConBuilder, "xTimeLimitsOfTypes", "Id");
                var listPreview = new TablePreviewViewModel4(SqlConBuilder, copyList, LangRes.ShrinkDbMsgCopyPreview, SelectedDatabase.InitialCatalog);
                _workspaces.Add(listPreview);
                // The preview is added before it is activated because SetActiveWorkspace asserts
                // that the workspace is in the collection.
                SetActiveWorkspace(listPreview);
            }
            else UiMessage.Display(LangRes.NewDbServerSelect, "", UiMessage.eType.Info);
        }
        #region Methods

        private void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            Debug.Assert(this._workspaces.Contains(workspace));
            // Moving the current item of the default view switches any control bound to the
            // workspaces to the new one.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this._workspaces);
            if (collectionView != null) collectionView.MoveCurrentTo(workspace);
        }
        private void GetDatabases()
        {
            // Builds a new collection of the known database objects whose DataSource matches the
            // selected server.
            Databases = new ObservableCollection<DbObjectViewModel>(_allDbObjectsVM.AllDbObjects.Where(c => c.DataSource == SelectedServer.DataSource).ToList());
        }


        void timer_Tick(object sender, EventArgs e)
        {
            // Counts down one second per tick; once below zero, it is re-estimated as UnitsRest ×
            // 0.005 seconds, e.g. 40000 units give 200 seconds.
            DurationRest = DurationRest.Subtract(new TimeSpan(0, 0, 1));
            if (DurationRest.TotalSeconds < 0) DurationRest = new TimeSpan(0, 0, Convert.ToInt32(UnitsRest * 0.005));
        }
        private void OnSqlMessageText(byte errorId, string infoLogMessage, UiResult.eType style)
        {
            // An empty message skips parsing, but the error id checks below still run.
            if (infoLogMessage != "")
            {
                // Fields are read by position: word[1] is the script name, word[2] the code and
                // word[3] the value, so a message needs at least three colons when the code is 1
                // to 4.
                string[] word = infoLogMessage.Split(':');

                switch (word[2].Trim())
                {
                    // Code 1 carries the total number of units.
                    case "1":
                        UnitsTotal = Convert.ToInt32(word[3].Trim());
                        break;
                    // Code 2 carries the estimated duration in seconds, which starts the
                    // countdown.
                    case "2":
                        DurationCopied = Convert.ToInt32(word[3].Trim());
                        break;
                    // Code 3 is a status line, shown without being logged.
                    case "3":
                        Msg = word[3].Trim();
                        Script = word[1].Trim();
                        break;
                    // Code 4 carries the progress count, which also updates UnitsRest.
                    case "4":
                        UnitsCopied = Convert.ToInt32(word[3].Trim());
                        break;
                    // Any other code is logged, and word[2] is shown as the message.
                    default:
                        infoLog.PrintToLog(infoLogMessage, word[1].Trim(), style);
                        Msg = word[2].Trim();
                        Script = word[1].Trim();
                        break;
                }
            }

            // abort
            if (errorId > 10)
            {
                // Any error id above 10 stops the selected node's background worker.
                Stop();
            }
            // copy limit error
            if (errorId == 6)
            {
                // Id 6 stops the run and, if the user confirms with OK, runs the root's second
                // child; this indexing needs at least two children.
                Stop();
                MessageBoxResult result = MessageBox.Show(LangRes.ShrinkDbMsgCopyWarning, LangRes.ShrinkDbMsgWarning, MessageBoxButton.OKCancel, MessageBoxImage.Warning);
                if (result == MessageBoxResult.OK)
                {
                    SelectedModel = _rootPerson.Children[1];
                    SelectedModel.Execute(true);
                }
            }
            // declaring error
            if (errorId == 3)
            {
                // Id 3 runs the root's second child without asking.
                SelectedModel = _rootPerson.Children[1];
                SelectedModel.Execute(true);
            }
        }
        private void TruncateDb()
        {
            // The log is cleared so the result window shows only this run.
            if (infoLog.Log.Count != 0) infoLog.Log.Clear();
            // The non-short-circuit & evaluates both checks, which is harmless because both are
            // plain string tests.
            if (!string.IsNullOrEmpty(SqlConBuilder.DataSource) & !string.IsNullOrEmpty(SqlConBuilder.InitialCatalog))
            {
                // The truncate runs only if the password dialog reports a successful login.
                if (OpenLogin(LangRes.NewDbMsgTruncate))
                {
                    //build execute module
                    var module = new Module {Class = "ExecSqlScript",Path = @"ProdDb\Tasks\DropFkConstraints&TruncateTables.sql"};
                    // A standalone node outside the tree gets the current connection string, and
                    // subscribing it lets its BatchResult open the result window.
                    TruncateModel = new TreeItemViewModel(SqlConBuilder.ConnectionString, module);
                    TruncateModel.PropertyChanged += OnPersonViewModelPropertyChanged;
                    TruncateModel.Execute(false);
                }
            }
            else UiMessage.Display(LangRes.NewDbServerSelect, "", UiMessage.eType.Info);
        }
        // set IsError if module name has error entry
        private void PropagateErrors(ReadOnlyCollection<TreeItemViewModel> pvmList, ObservableCollection<InfoItem> errorList)
        {
            foreach (var dbvm in pvmList)
            {
                // A node is flagged when an error's Script equals its file name without extension,
                // e.g. path Tasks\Foo.sql matches Foo; this method only sets the flag and never
                // clears it.
                if (errorList.Any(n => n.Script == Path.GetFileNameWithoutExtension(dbvm.Path))) dbvm.HasFailed = true;
                if (dbvm.Children.Count != 0) PropagateErrors(dbvm.Children, errorList);
            }
        }
        // propagates the sql connection string
        private void PropagateConString(ReadOnlyCollection<TreeItemViewModel> pvmList)
        {
            foreach (var ctvm in pvmList)
            {
                // Each node gets a copy of the current string, so later builder changes need
                // another propagation.
                ctvm.ConString = SqlConBuilder.ConnectionString;
                if (ctvm.Children.Count != 0) PropagateConString(ctvm.Children);
            }
        }
        // propagates the parameter list (like db name)
        private void PropagateParameters(ReadOnlyCollection<TreeItemViewModel> pvmList)
        {
            foreach (var ctvm in pvmList)
            {
                // All nodes share this one SortedList instance.
                ctvm.Parameters = Parameters;
                if (ctvm.Children.Count != 0) PropagateParameters(ctvm.Children);
            }
        }


        // creates the parameterlist with param names / values
        private void FillParameterList()
        {
            Parameters = new SortedList<string, string>();
            // The Execute guard ensures a non-empty InitialCatalog, which only the
            // SelectedDatabase setter provides, so SelectedDatabase is set here.
            Parameters.Add("{DbName}", SelectedDatabase.InitialCatalog);
        }
        // start the selected module under root node
        private void Execute()
        {
            // Both a server and a database must be chosen, or only a notice is shown.
            if (!string.IsNullOrEmpty(SqlConBuilder.DataSource) & !string.IsNullOrEmpty(SqlConBuilder.InitialCatalog))
            {
                // Shrinking runs only with the shrink option chosen; otherwise the user is pointed
                // to the truncate action.
                if (BoolShrink)
                {
                    // check if TimeLimitsOfTypes is full
                    if (CheckTimeLimitsOfTypes())
                    {
                        // The log is cleared only after the limits check passes, so a failed check
                        // keeps the previous run's log.
                        if (infoLog.Log.Count != 0) infoLog.Log.Clear();
                        if (OpenLogin(LangRes.ShrinkDbMsgConfirm))
                        {
                            FillParameterList();
                            PropagateParameters(_rootPerson.Children);
                            PropagateConString(_rootPerson.Children);
                            if (SelectedModel != null)
                            {
                                // double execute branche?
                                if (SelectedModel == _rootPerson.Children[1]) SelectedModel = _rootPerson;
                                SelectedModel.Execute(true);
                            }
                            else UiMessage.Display(LangRes.NewDbModSelect, "", UiMessage.eType.Info);
                        }
                    }
                }
                else UiMessage.Display(LangRes.ShrinkDbServerSelectTruncate, "", UiMessage.eType.Info);
            }
            else UiMessage.Display(LangRes.NewDbServerSelect, "", UiMessage.eType.Info);
        }

        // stop the selected module under root node
        private void Stop()
        {
            // Only the selected node is stopped; it cannot change while a run is busy, because
            // selection is frozen then.
            if (SelectedModel != null) SelectedModel.StopBGW();
        }

        // save the model
        private void Save()
        {
            if (_modTree != null)
            {
                try
                {
                    // A message appears only on a true result, and exceptions are swallowed, so
                    // those cases show nothing.
                    if (_modTree.SaveToXML())
                        UiMessage.Display(LangRes.NewDbChangesSuccess, "", UiMessage.eType.Info);
                }
                catch (Exception)
                {
                }
            }
        }
        // view script
        private void View()
        {
            if (SelectedView != null) SelectedView.ViewScript();
        }
        /// <summary>
        /// show the login dialog
        /// </summary>
        /// <returns></returns>
        private bool OpenLogin(string inputString)
        {
            // The dialog gets the prompt and the configured deletion password, and boolLogin is
            // read after the modal dialog closes.
            LoginWindow login = new LoginWindow(inputString, App.Settings.DeletionPassword);
            login.ShowDialog();
            return login.boolLogin;
        }
        //check if TimeLimitsOfTypes List is filled
        private bool CheckTimeLimitsOfTypes()
        {
            bool isFull = false;
            // The connection string is non-empty once a server has been chosen.
            if (!string.IsNullOrEmpty(SqlConBuilder.ConnectionString))
            {
                SqlConnection connection = new SqlConnection(SqlConBuilder.ConnectionString);
                SqlCommand command = new SqlCommand();
                // Set Command Connection
                command.CommandText = "SELECT Count(Id) FROM TimeLimitsOfTypes";
                command.Connection = connection;
                // execute command
                try
                {
                    connection.Open();
                    // A row count above zero counts as filled; zero shows a notice and returns
                    // false.
                    var result = Convert.ToInt32(command.ExecuteScalar());
                    connection.Close();
                    if (result > 0)
                    {
                        isFull = true;
                    }
                    else UiMessage.Display(LangRes.DelSetLimitsEmpty, LangRes.DelSetLimitsEmpty, UiMessage.eType.Info);
                }
                catch (Exception ex)
                {
                    // On a failed query, the error is shown and false is returned, so Execute does
                    // not start.
                    UiMessage.Display(LangRes.DelSetNoLimits + LangRes.AppMsgDetails, ex.Message, UiMessage.eType.Error);

                }
                finally
                {
                    // Closes the connection when an exception occurred after Open.
                    if (connection.State == ConnectionState.Open) connection.Close();
                }
            }
            return isFull;
        }
        // add event handlers in the case of new modules
        private void AddPropertyChanged(ReadOnlyCollection<TreeItemViewModel> pvmList)
        {
            foreach (var item in pvmList)
            {
                item.PropertyChanged += OnPersonViewModelPropertyChanged;
                // Recurses so that nodes at every depth are subscribed.
                if (item.Children.Count != 0) AddPropertyChanged(item.Children);
            }
        }
        #endregion

        #region event handlers
        private void OnPersonViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CancelEnabled")
            {
                TreeItemViewModel pvm = sender as TreeItemViewModel;
                // Only the selected node's CancelEnabled drives the busy flag.
                if (pvm == SelectedModel) IsBgwBusy = pvm.CancelEnabled;
            }
            if (e.PropertyName == "IsSelected")
            {
                if ((sender as TreeItemViewModel).IsSelected)
                {
                    try
                    {
                        //don't allow selection change if bgworker is busy
                        if (!IsBgwBusy) SelectedModel = sender as TreeItemViewModel;
                        // The view target follows each selection even while busy, so scripts can
                        // be viewed during a run.
                        SelectedView = sender as TreeItemViewModel;
                    }
                    catch (Exception ex)
                    {
                        TreeItemViewModel treeItem = sender as TreeItemViewModel;
                        UiMessage.Display("Error", treeItem.Name + ": " + ex.Message, UiMessage.eType.Error);
                    }
                }
            }
            if (e.PropertyName == "BatchResult")
            {
                bool result = (sender as TreeItemViewModel).BatchResult;
                if (result)
                {
                    // After a successful batch, the database's table list is reloaded; this relies
                    // on SelectedDatabase being set.
                    SelectedDatabase.GetTableList();
                    SelectedDatabase.GetTables();
                }
                // test if infolog contains Error-XML
                if (infoLog.Log.Any(c => c.Type == "Error"))
                {
                    // Only Error entries are used to flag failed nodes, but the result window
                    // shows the whole log.
                    ObservableCollection<InfoItem> errorList = new ObservableCollection<InfoItem>(infoLog.Log.Where(c => c.Type == "Error").ToList());
                    PropagateErrors(_rootPerson.Children, errorList);
                    ResultWindow err = new ResultWindow(LangRes.NewDbMsgResultErrors, infoLog.Log);
                    err.ShowDialog();
                }
                else
                {
                    // show success window                  
                    ResultWindow succ = new ResultWindow(LangRes.NewDbMsgResultSuccess, infoLog.Log);
                    succ.ShowDialog();
                }
            }

        }
        #endregion
    }
}
