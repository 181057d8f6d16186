namespace DbControl.ViewModel
{
    using System;
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Linq;
    using System.Windows;
    using System.Windows.Input;
    using System.Windows.Threading;

    using DbControl.Model;
    /// <summary>
    /// This class contains all Databases and methods to show statistics overview of the Databases and handles with them
    /// </summary>
    public class AllDbStatisticsViewModel : WorkspaceViewModel
    {
        #region Background Worker - Member & Define Methods

        /// <summary>
        /// Background worker to load and refresh the databases statistics.
        /// </summary>
        private readonly BackgroundWorker bgw = new BackgroundWorker();

        /// <summary>
        /// select activation of the UI Elements- "Start Update Measurement" button
        /// </summary>
        private bool startEnabled = true;

        /// <summary>
        /// select aktivation of the UI Elements - "Cancel Update Measurement" button
        /// </summary>
        private bool cancelEnabled = false;

        /// <summary>
        /// loop depth
        /// </summary>
        private int bgw_loopIndex = 0;

        /// <summary>
        /// databases of the running load, handed to the worker again when it restarts after an error
        /// </summary>
        private List<DbObjectViewModel> bgw_Databases;

        #endregion

         #region Member & properties

        /// <summary>
        /// Timer for the proceeded automatic update (refresh) of the statistics
        /// </summary>
        private DispatcherTimer dispatcherTimer;
         #region RelayCommands

        /// <summary>
        /// RelayCommand to update properties off allDatabases
        /// </summary>
        private RelayCommand _updatePropertiesCommand;

        /// <summary>
        /// RelayCommand to start timer
        /// </summary>
        private RelayCommand _startTimerCommand;

        /// <summary>
        /// RelayCommand to stop timer
        /// </summary>
        private RelayCommand _stopTimerCommand;

        /// <summary>
        /// RelayCommand to shrink database log file.
        /// </summary>
        private RelayCommand _shrinkLogCommand;
        
        /// <summary>
        /// RelayCommand to select all databases
        /// </summary>
        private RelayCommand _selectAllCommand;

        /// <summary>
        /// RelayCommand to clear selection
        /// </summary>
        private RelayCommand _clearSelectionCommand;

        #endregion
        #region Statistics Definitions

        /// <summary>
        /// Selected Statstics from one Database from the All Statistics overview
        /// </summary>
        private DbStatisticsViewModel selectedDatabase;

        /// <summary>
        /// Getter/Setter for the selectedDatabase
        /// </summary>
        public DbStatisticsViewModel SelectedDatabase
        {
            get => selectedDatabase;
            set 
            { 
                selectedDatabase = value;
                OnPropertyChanged("SelectedDatabase");
            }
        }

        /// <summary>
        /// ObservableCollection for all loaded statistics of the connected Databases.
        /// </summary>
        private ObservableCollection<DbStatisticsViewModel> allDbObjectsProperties;

        /// <summary>
        /// Getter/Setter for the allDbObjectsProperties
        /// </summary>
        public ObservableCollection<DbStatisticsViewModel> AllDbObjectsProperties
        {
            get => allDbObjectsProperties;
            set 
            {   
                allDbObjectsProperties = value;
                OnPropertyChanged("AllDbObjectsProperties");
            }
        }

        /// <summary>
        /// ObservableCollection to manage all created and connected Databases.
        /// </summary>
        private ObservableCollection<DbObjectViewModel> _databases;

        /// <summary>
        /// Getter/Setter for the Databases
        /// </summary>
        public ObservableCollection<DbObjectViewModel> Databases
        {
            get => _databases;
            set 
            { 
                _databases = value;
                OnPropertyChanged("Databases");
            }
        }

        /// <summary>
        /// ObservableCollection to manage all Databases which were selected.
        /// </summary>
        private ObservableCollection<DbObjectViewModel> selectedDatabases = new ObservableCollection<DbObjectViewModel>();

        /// <summary>
        /// Getter/Setter for the selectedDatabases
        /// </summary>
        public ObservableCollection<DbObjectViewModel> SelectedDatabases
        {
            get => selectedDatabases;
            set 
            { 
                selectedDatabases = value;
                OnPropertyChanged("SelectedDatabases");
            }
        }

        /// <summary>
        /// Update interval for the measurements in minutes shown in the UI:"All Databases Tab"
        /// </summary>
        private int updateInterval;

        /// <summary>
        /// Getter/Setter for the updateInterval
        /// </summary>
        public int UpdateInterval
        {
            get => updateInterval;
            set 
            {
                if (value == updateInterval) return;
                updateInterval = value;
                // The timer is created in the constructor, so a new interval takes effect at once,
                // even while running; zero is not applied, as StartTimer refuses it too.
                if (dispatcherTimer != null && updateInterval != 0) dispatcherTimer.Interval = new TimeSpan(0, updateInterval, 0);
                OnPropertyChanged("UpdateInterval");
            }
        }

        /// <summary>
        /// Getter/Setter for the StartEnabled
        /// </summary>
        public bool StartEnabled
        {
            get => startEnabled;
            set 
            {
                if (value == startEnabled) return;
                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }

        /// <summary>
        /// Getter/Setter for the CancelEnabled
        /// </summary>
        public bool CancelEnabled
        {
            get => cancelEnabled;
            set 
            {
                if (value == cancelEnabled) return;
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }

        /// <summary>
        /// Operation to be executed by the background worker
        /// </summary>
        private string bgw_Operation;

        /// <summary>
        /// Override the Display name TabName
        /// </summary>
        public override string DisplayName
        {
            get => base.DisplayName;
            protected set 
            { 
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        #endregion 

        #endregion

        #region Public Ctor
        
        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="databases">Observableconnection to manage all created databases.</param>
        public AllDbStatisticsViewModel(ObservableCollection<DbObjectViewModel> databases)
        {
            DisplayName = LangResource.LangResource.AllDbTab;
            Databases = databases;

            //init timer and attach methode
            dispatcherTimer = new DispatcherTimer();
            // Each tick only re-reads measurements of statistics already loaded; it never adds
            // databases, so nothing happens until a first load fills the list.
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            
            //init collection for all database object properties (overview only)
           AllDbObjectsProperties = new ObservableCollection<DbStatisticsViewModel>();

            //init BackgroundWorker methods
            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
            // Cancellation is allowed but LoadStatistics never checks CancellationPending, so a
            // load runs to the end of its list.
            bgw.WorkerSupportsCancellation = true;
        }  

        #endregion
 
        #region commands 

        /// <summary>
        /// function for the button to update all statistics inside the DataGrid
        /// </summary>
        public ICommand UpdatePropertiesCommand
        {
            get
            {
                if (_updatePropertiesCommand == null)
                {
                    _updatePropertiesCommand = new RelayCommand(
                        param => this.UpdateAllStatistics());
                }
                return _updatePropertiesCommand;
            }
        }

        /// <summary>
        /// function for the button to enable the AutoUpdate Timer for the DataGrid statistics
        /// </summary>
        public ICommand StartTimerCommand
        {
            get
            {
                if (_startTimerCommand == null)
                {
                    _startTimerCommand = new RelayCommand(
                        param => this.StartTimer());
                }
                return _startTimerCommand;
            }
        }

        /// <summary>
        /// function for the button to disable the AutoUpdate Timer for the DataGrid statistics
        /// </summary>
        public ICommand StopTimerCommand
        {
            get
            {
                if (_stopTimerCommand == null)
                {
                    _stopTimerCommand = new RelayCommand(
                        param => this.StopTimer());
                }
                return _stopTimerCommand;
            }
        }            

        /// <summary>
        /// Function for the button to shrink the database logfile
        /// </summary>
        public ICommand ShrinkLogCommand
        {
            get
            {
                if (_shrinkLogCommand == null)
                {
                    _shrinkLogCommand = new RelayCommand(
                        param => this.ShrinkLog());
                }
                return _shrinkLogCommand;
            }
        }
        
        /// <summary>
        /// function for the button to select all databases in the Selection DataGrid
        /// </summary>
        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    _selectAllCommand = new RelayCommand(
                        param => this.SelectAll());
                }
                return _selectAllCommand;
            }
        }

        /// <summary>
        /// function for the button to clear the selection in the Selection DataGrid
        /// </summary>
        public ICommand ClearSelectionCommand
        {
            get
            {
                if (_clearSelectionCommand == null)
                {
                    _clearSelectionCommand = new RelayCommand(
                        param => this.ClearSelection());
                }
                return _clearSelectionCommand;
            }
        }

        #endregion

        #region override methods

        /// <summary>
        /// Update the DisplayName
        /// </summary>
        public override void UpdateLanguage()
        {
            DisplayName = LangResource.LangResource.AllDbTab;
        }
       
        #endregion
       
        #region Select/Clear methods

        /// <summary>
        /// Select all Database in the Database-Selection-List
        /// </summary>
        private void SelectAll()
        {
            if (Databases.Any(c => c.IsValidConnection))
                foreach (DbObjectViewModel dbObj in Databases.Where(c => c.IsValidConnection))
                {
                    // Duplicates are judged by name and data source, not by object identity, so a
                    // second entry for the same database is not added.
                    if (!SelectedDatabases.Any(n => (n.Name == dbObj.Name) & (n.DataSource == dbObj.DataSource))) SelectedDatabases.Add(dbObj);
                    OnPropertyChanged("SelectedDatabases");
                }
        }
        
        /// <summary>
        /// Clear the Database-Selection-List
        /// </summary>
        private void ClearSelection()
        {
            if (SelectedDatabases.Count != 0)
            {
                SelectedDatabases.Clear();
                OnPropertyChanged("SelectedDatabases");
            }
        }

        #endregion
        #region Update methods

        /// <summary>
        /// shrink the transactionlog of the selected Database on allDbTabItem
        /// </summary>
        private void ShrinkLog()
        {
            if (SelectedDatabase != null)
            {
                // Shrinks the log of the database behind the selected statistics, then re-reads
                // that entry so the shown sizes reflect the shrink.
                SqlDbObjectsAccess.ShrinkLogfile(SelectedDatabase.Parent.SqlConStringBuilder);
                SelectedDatabase.ExtractStatistics(true);
            }
            else UiMessage.Display(LangResource.LangResource.AllDbMsgLogShrink, "", UiMessage.eType.Info);

        }

        /// <summary>
        /// Update the statistics for all loaded databases
        /// </summary>
        private void UpdateAllStatistics()
        {
            List<DbObjectViewModel> DatabasesToUpdate = new List<DbObjectViewModel>();

            //If no Database is selected use all
            if (SelectedDatabases.Count == 0) DatabasesToUpdate = Databases.Where(c => c.IsValidConnection).ToList();
            else DatabasesToUpdate = SelectedDatabases.ToList();

            foreach (DbObjectViewModel dbovm in DatabasesToUpdate)
            {
                // A database already shown (same line and name) is refreshed in place; otherwise a
                // new statistics entry is created. LoadStatistics relies on this flag.
                if (AllDbObjectsProperties.Any(c => (c.Line == dbovm.Line) & (c.DbName == dbovm.Name))) dbovm.UpdateOrCreate = true;
                else dbovm.UpdateOrCreate = false;
            }
            // With no selection and no valid connection the list is empty and no load starts;
            // RunWorkerAsync would throw if a load were still busy.
            if (DatabasesToUpdate.Count != 0)
            {
                bgw_Operation = "Load";
                bgw_Databases = DatabasesToUpdate;
                bgw.RunWorkerAsync(DatabasesToUpdate);

                // Read right after RunWorkerAsync, IsBusy is true, so Start is disabled and Cancel
                // enabled until the completion handler resets them.
                StartEnabled = !bgw.IsBusy;
                CancelEnabled = bgw.IsBusy;
            }
        }

        /// <summary>
        /// Update the Measurement-statistics for all loaded databases.
        /// </summary>
        private void UpdateMeasurementStatistics()
        {
            // update measurement of all databases
            foreach (DbStatisticsViewModel dsvm in AllDbObjectsProperties)
            {
                dsvm.ExtractMeasurementStatistics();
            }
        }

        #endregion

        #region Timer methods
       
        /// <summary>
        /// start the autoupdate-timer
        /// </summary>
        private void StartTimer()
        {
            // An interval of zero minutes is refused; the timer only starts with a positive
            // whole-minute interval, e.g. 5 gives ticks every 5 minutes.
            if (UpdateInterval != 0)
            {
                dispatcherTimer.Interval = new TimeSpan(0, UpdateInterval, 0);
                dispatcherTimer.Start();
                UiMessage.Display(LangResource.LangResource.AllDbMsgUpdateStart, "", UiMessage.eType.Info);
            }
            else
            {
                UiMessage.Display(LangResource.LangResource.AllDbMsgInterval, "", UiMessage.eType.Info);
            }
        }

        /// <summary>
        /// Stop the autoupdate-timer
        /// </summary>
        private void StopTimer()
        {
            dispatcherTimer.Stop();
            UiMessage.Display(LangResource.LangResource.AllDbMsgUpdateStop, "", UiMessage.eType.Info);
        }
        
        /// <summary>
        /// Update trigger on tick of the autoupdate-timer.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            UpdateMeasurementStatistics();
        }
        #endregion

        #region dispose

        protected override void OnDispose() 
        {
            // The timer is stopped and each statistics entry is disposed before the list is
            // cleared, so nothing owned by them outlives this workspace.
            dispatcherTimer.Stop();
            foreach (DbStatisticsViewModel dsvm in AllDbObjectsProperties) dsvm.Dispose();
            AllDbObjectsProperties.Clear();
        }
        #endregion

        #region Background Worker methods
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Only the "Load" operation is handled; any other value leaves the worker doing
            // nothing.
            if (bgw_Operation == "Load") this.LoadStatistics(worker, e);
        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UiMessage.Display(LangResource.LangResource.AllDbMsgError + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);
                // After an error the worker is restarted with the same databases; LoadStatistics
                // then continues at bgw_loopIndex, after the database that threw.
                bgw.RunWorkerAsync(bgw_Databases);
            }
            else
                if (e.Cancelled) UiMessage.Display(LangResource.LangResource.AllDbMsgCancel, "", UiMessage.eType.Info);
            else
            {
                // Resets the resume point only after a clean finish, so the next load starts from
                // the first database again.
                bgw_loopIndex = 0;

                if (bgw_Operation == "Load")
                {
                    UiMessage.Display(LangResource.LangResource.AllDbMsgStatsSuccess, "", UiMessage.eType.Info);

                    //preselectionx the first statistic on the all statistics overview
                    if (AllDbObjectsProperties.Count != 0)
                    {
                        // Preselects the first entry only when nothing is selected yet, keeping
                        // the user's choice across refreshes.
                        if (SelectedDatabase == null) SelectedDatabase = AllDbObjectsProperties.First();
                    }
                }
                // The worker has finished here, so Start is re-enabled and Cancel disabled.
                StartEnabled = !bgw.IsBusy;
                CancelEnabled = bgw.IsBusy;
            }
        }

        /// <summary>
        /// BackgroundWorker to load the Statistics.
        /// </summary>
        private void LoadStatistics(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (e.Argument != null)
            {
                List<DbObjectViewModel> databases = e.Argument as List<DbObjectViewModel>;
                // Entries shown before this load; the adds below are posted to the UI thread while
                // the loop runs, so the bound collection itself is not enumerated here.
                List<DbStatisticsViewModel> shownStatistics = AllDbObjectsProperties.ToList();

                // Starts at bgw_loopIndex, which counts databases already handled, so a run
                // continues after the last processed one; it is incremented before the work, so a
                // database that threw is skipped next time.
                for (int i = bgw_loopIndex; i < databases.Count; i++)
                {
                    DbObjectViewModel db = databases[i];
                    bgw_loopIndex++;
                    DbStatisticsViewModel newVM = new DbStatisticsViewModel(db.BaseDbObject);

                    if (newVM != null)
                    {
                        if (db.UpdateOrCreate)
                        {
                            // Single throws if no entry or more than one matches name and line;
                            // the flag set in UpdateAllStatistics assumes exactly one exists.
                            DbStatisticsViewModel DbStatVM = shownStatistics.Where(c => (c.DbName == newVM.DbName) & (c.Line == newVM.Line)).Single();
                            DbStatVM.ExtractStatistics(true);
                        }
                        else
                        {
                            newVM.ExtractStatistics(false);
                            // The collection is bound to the UI and can only change on the
                            // dispatcher thread, so the add is posted there; statistics are
                            // extracted first on the worker thread.
                            Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => AllDbObjectsProperties.Add(newVM)));
                        }
                    }
                }
            }
        }
        #endregion
    }
}
