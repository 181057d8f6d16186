/*
 * Drives a tab that deletes test data from one selected result database and manages the collector
 * service that feeds it. Choosing a database that belongs to exactly one factory line builds the
 * SQL connection and a service controller, reads the deletion figures, and starts a chain of jobs
 * on a single BackgroundWorker. Each job is chosen by setting bgw_Operation before RunWorkerAsync,
 * and both bgw_DoWork and bgw_RunWorkerCompleted branch on that same field. The service check is
 * followed by Populate, which fills the TestList filter lists. Items chosen in those lists, the
 * date range and the serial filter make up the WHERE clause that loading, row counting and manual
 * deletion all use. Batch deletion calls a stored procedure once per batch and updates the
 * progress properties as it goes. The worker is shared, and RunWorkerAsync throws on a busy
 * worker, so jobs must never overlap.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.ServiceProcess;
using System.Text.RegularExpressions;
using System.Timers;
using System.Windows;
using System.Windows.Input;
using DbControl.LangResource;
using DbControl.Model;

namespace DbControl.ViewModel
{
	public class DeleteObjectViewModel : WorkspaceViewModel
	{
		/// <summary>
		/// Stores the shared database list and the factory model, then wires the worker. The table
		/// references are loaded here, so the four filter keys already exist when the first
		/// populate runs.
		/// </summary>
		public DeleteObjectViewModel(AllDbObjectsViewModel allDbObjects, FactoryModel factoryModel)
		{
			_allDbObjects = allDbObjects;
			_factoryModel = factoryModel;

			//set tabname
			DisplayName = LangResource.LangResource.DelTab;

			//open event handle on resulting messages
			UiResult.AttachMessageMonitor(OnSqlMessageText);

			//open event handle for background worker
			bgw.DoWork += bgw_DoWork;
			bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
			// Without this, the call to CancelAsync in CancelDeletion would throw
			// InvalidOperationException.
			bgw.WorkerSupportsCancellation = true;
			LoadTableReferences();
		}
		//public property required for background worker
		public string WildcardString
		{
			// Holds the pattern typed for WildcardFilter, which matches it against item names
			// without regard to case.
			get { return wildcardString; }
			set
			{
				if (value == wildcardString) return;
				wildcardString = value;
				OnPropertyChanged("WildcardString");
			}
		}

		//public property required for background worker
		public SortedList<string, string> WildcardStringList
		{
			// Maps each filter key to the comma-joined names of its selected items, as built by
			// GetWildcardString. Unlike most setters here, it raises a change even when the same
			// instance is assigned again.
			get { return wildcardStringList; }
			set
			{
				wildcardStringList = value;
				OnPropertyChanged("WildcardStringList");
			}
		}

		//public property required for background worker
		public SortedList<string, ObservableCollection<IdNameTableItemViewModel>>
			TestList
		{
			// Keyed by filter key, for example "TypeID" or "BenchID". Each list is rebuilt by
			// PopulateObservableCollections and, once filled, holds a "*" item whose selection
			// means the key adds no condition.
			get { return testList; }
			set
			{
				testList = value;
				OnPropertyChanged("TestList");
			}
		}

        public List<ParamDbTableReferences> TableReferences
        {
            // The four lookup tables whose BaseTable names drive both populate queries and the key
            // lookups in GetSelectionStringItems.
            get { return tableReferences; }
            set
            {
                tableReferences = value;
                OnPropertyChanged("TableReferences");
            }
        }

		//public property required for background worker
		public DataTable StaticTable
		{
			// Equality here compares references, so only assigning a new table raises a change.
			get { return staticTable; }
			set
			{
				if (value == staticTable) return;
				staticTable = value;
				OnPropertyChanged("StaticTable");
			}
		}

		//public property required for background worker
		public DataView DView
		{
			get { return dView; }
			set
			{
				if (value == dView) return;
				dView = value;
				OnPropertyChanged("DView");
			}
		}

        //is target for bind source property "BgwLoop"
        public int BgwLoop
        {
            // Index of the next table reference that PopulateObservableCollections reads. It grows
            // by one per table and is reset to 0 when the populate completes.
            get { return bgwLoop; }
            set
            {
                bgwLoop = value;
                OnPropertyChanged("BgwLoop");
            }
        }

		private readonly AllDbObjectsViewModel _allDbObjects;
		private readonly FactoryModel _factoryModel;
		/// <summary>
		/// One worker serves every job. What it runs depends only on bgw_Operation at the moment it
		/// starts.
		/// </summary>
		private readonly BackgroundWorker bgw = new BackgroundWorker();
		private SortedList<string, string> wildcardStringList = new SortedList<string, string>();
		private SortedList<string, ObservableCollection<IdNameTableItemViewModel>> testList = new SortedList<string, ObservableCollection<IdNameTableItemViewModel>>();
        private List<ParamDbTableReferences> tableReferences = new List<ParamDbTableReferences>();
		private DataTable staticTable = new DataTable();
		private readonly InfoLog infoLog = new InfoLog();
		private IList _selectedRows = new ArrayList(); 
		/// <summary>
		/// Default lower bound for the Time filter. PopulateObservableCollections replaces it with
		/// the earliest time found.
		/// </summary>
		private DateTime dateFrom = new DateTime(1995, 1, 1);
        private DateTime dateUntil = DateTime.Now;
		private RelayCommand startCommand;
		private RelayCommand cancelCommand;
		private RelayCommand startServiceCommand;
		private RelayCommand stopServiceCommand;
		private RelayCommand _deleteCommand;
		private RelayCommand _loadCommand;
		private RelayCommand _clearFilterSingleCommand;
		private RelayCommand _wildcardFilterCommand;
		/// <summary>
		/// Targets the collector service on the collector's location machine. It is rebuilt each
		/// time a matching database is selected.
		/// </summary>
		private ServiceController controller;
		private SqlConnectionStringBuilder SqlConBuilder;
		private SqlConnection DbCon;
		private string CollectorSource;
		private string Collector;
		/// <summary>
		/// One of "Deletion", "Service", "ManualDeletion", "Load" or "Populate". It is read again
		/// in the completed handler, so it must not change while a job runs.
		/// </summary>
		private string bgw_Operation;
		private string wildcardString;
		private DataView dView;
        private int bgwLoop;
		private SortedList<string, string> Parameters;
		private bool deleteProtocol;
		private string serialFilter;
		private int rowNumber;
		private DbObjectViewModel selectedDatabase;
        /// <summary>
        /// Batch index reached by DelLoop. Together with nLoops it gives the number of batches left
        /// in Cycles.
        /// </summary>
        private int idxLoop = 0;
		/// <summary>
		/// Number of batches needed for UnitsToDelete, recomputed whenever UnitsToDeleteRun is set
		/// to a positive value.
		/// </summary>
		private int nLoops;
		private int unitsToDeleteRun;
		private int cycles;
		private int unitsToDelete;
		private int unitsDeleted;
		private TimeSpan durationInterpolated;
		private int totalDeleted;
		private int deleteDuration;
		private int progBarValue;
		private int progBarMax = 100;
        private bool isComboBoxEnabled = true;
		private bool startEnabled;
		private bool cancelEnabled;
		private bool serviceActive;
		private bool serviceInactive;
		private bool typeAndBench;
		
		/// <summary>
		/// Raises a change from the setter so the tab header follows UpdateLanguage.
		/// </summary>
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

		public bool DeleteProtocol
		{
			get{ return deleteProtocol; }
			set{
				if (value == deleteProtocol) return;
				deleteProtocol = value;
				OnPropertyChanged("DeleteProtocol");
				}
		}

		public IList SelectedRows
		{
			get { return _selectedRows; }
			set
			{
				_selectedRows = value;
				OnPropertyChanged("SelectedRows");
			}
		}
		#region date and text props

		public DateTime DateFrom
		{
			get{ return dateFrom; }
			set{
				if (value == dateFrom) return;
				dateFrom = value;
				OnPropertyChanged("DateFrom");
				}
		}

		public DateTime DateUntil
		{
			get{ return dateUntil; }
			set{
				if (value == dateUntil) return;
				dateUntil = value;
				OnPropertyChanged("DateUntil");
				}
		}

		public string SerialFilter
		{
			get{ return serialFilter; }
			set{
				// Example: typing "AB*" stores "AB%". GetSelectionString then matches it through
				// "Serial LIKE @Serial" only when the text is not empty.
				if (value == serialFilter) return;
				serialFilter = value;
                //if there is a wildcard "*" typed in the filter, exchange with the SQL wildcard
                if (serialFilter.Contains('*')) serialFilter = serialFilter.Replace('*', '%');
				OnPropertyChanged("SerialFilter");
				}
		}

		public int RowNumber
		{
			get{ return rowNumber; }
		set{
				if (value == rowNumber) return;
				rowNumber = value;
				OnPropertyChanged("RowNumber");
				}
		}

		#endregion

		public ObservableCollection<DbObjectViewModel> Databases
		{
			get { return _allDbObjects.AllDbObjects; }
		}

		public DbObjectViewModel SelectedDatabase
		{
			get
			{ return selectedDatabase; }

			set
			{
                // Null and a repeat of the current database are ignored, so nothing is reloaded in
                // those cases.
                if (ReferenceEquals(value, selectedDatabase) || value == null) return;
                selectedDatabase = value;
                OnPropertyChanged("SelectedDatabase");

                // A fresh builder and connection are made first. A database with no matching
                // factory line is left with these empty objects and loads nothing.
                SqlConBuilder = new SqlConnectionStringBuilder();
                DbCon = new SqlConnection();

			    // A line matches when its result database has the same name and the same server
			    // data source as the selection.
			    if (_factoryModel.Lines.Any(c => c.ResultDb.Name == selectedDatabase.Name &
			                                     c.ResultDb.SqlServer.DataSource == selectedDatabase.DataSource))
			    {
			        SqlConBuilder.DataSource = selectedDatabase.DataSource;
                    SqlConBuilder.IntegratedSecurity = selectedDatabase.IntegratedSecurity;
                    SqlConBuilder.InitialCatalog = selectedDatabase.InitialCatalog;

                    // User and password are only copied when they are set, which leaves them out
                    // when integrated security is used.
                    if (selectedDatabase.Password != null) SqlConBuilder.Password = selectedDatabase.Password;
                    if (selectedDatabase.User != null) SqlConBuilder.UserID = selectedDatabase.User;

                    DbCon = new SqlConnection(SqlConBuilder.ConnectionString);

                    // Single requires exactly one matching line. Two lines sharing the same result
                    // database would throw here.
                    var fi = _factoryModel.Lines.Where(c => c.ResultDb.Name == selectedDatabase.Name &
			                                               c.ResultDb.SqlServer.DataSource == selectedDatabase.DataSource).Single();

			        // The collector name and location are only assigned when the line has them.
			        if (fi.Collector != null && fi.Collector.Location != null) CollectorSource = fi.Collector.Location.Name;
                    if (fi.Collector != null) Collector = fi.Collector.Name;

                    // The two arguments are the service name and the machine to query, here the
                    // collector and its location.
                    controller = new ServiceController(Collector, CollectorSource);

                    // Deletion figures are only read if the limits table exists. The result of
                    // CleanupDbTypeAndBench decides which stored procedure DelLoop calls.
                    if (SqlDbObjectsAccess.DatabaseTableExists(SqlConBuilder, "TimeLimitsOfTypes"))
                    {
                        if (SqlDbObjectsAccess.CleanupDbTypeAndBench(SqlConBuilder.ConnectionString)) TypeAndBench = true; else TypeAndBench = false;

                        GetDeletionInfo();
                    }
                    else UiMessage.Display(LangResource.LangResource.DelMsgLimitsExist, "", UiMessage.eType.Info);

                    // Runs whether or not the limits table exists, and starts the Service job,
                    // which is followed by Populate.
                    CheckBackgroundService();
			    }
			}
		}

		public int UnitsToDeleteRun
		{
			get { return unitsToDeleteRun; }
			set
			{
				unitsToDeleteRun = value;
				if (value > 0)
				{
					// Example: 2500 units with 1000 per run gives ceil(2.5) = 3 batches. A zero or
					// negative value leaves nLoops and Cycles unchanged.
					nLoops = Convert.ToInt32(Math.Ceiling((double)UnitsToDelete / (double)UnitsToDeleteRun));
                    // Example with nLoops 3: index 1 gives Cycles 3 - 2 = 1, while index 0 gives
                    // the full 3.
                    if (idxLoop != 0) Cycles = nLoops - (idxLoop + 1);
                    else Cycles = nLoops;
				}
				OnPropertyChanged("UnitsToDeleteRun");
			}
		}

        public int IdxLoop
        {
            get { return idxLoop; }
            set
            {
                idxLoop = value;
                // Example with nLoops 3: index 0 shows 3 cycles, index 1 shows 1 and index 2 shows
                // 0, counting the batches left after the current one.
                if (value != 0) Cycles = nLoops - (idxLoop + 1);
                else Cycles = nLoops;
				OnPropertyChanged("IdxLoop");
            }
        }

		public int Cycles
		{
            get { return cycles; }
            set
            {
                if (value == cycles) return;
                cycles = value;
                OnPropertyChanged("Cycles");
            }
		}

		public int UnitsToDelete
		{
			get { return unitsToDelete; }
			set
			{
				if (value == unitsToDelete) return;
				unitsToDelete = value;
				// The bar maximum becomes the units already deleted plus those left. For example,
				// 700 deleted and 1800 left gives 2500. Zero leaves the maximum as it is.
				if (value > 0) ProgBarMax = UnitsDeleted + value;
				OnPropertyChanged("UnitsToDelete");
			}
		}

		public int UnitsDeleted
		{
			get { return unitsDeleted; }
			set
			{
				if (value == unitsDeleted) return;
				unitsDeleted = value;
				// The bar only follows positive counts, so resetting to 0 does not move it.
				if (value > 0) ProgBarValue = value;
				OnPropertyChanged("UnitsDeleted");
			}
		}

		public TimeSpan DurationInterpolated
		{
			get { return durationInterpolated; }
			set
			{
				if (value == durationInterpolated) return;
				durationInterpolated = value;
				OnPropertyChanged("DurationInterpolated");
			}
		}

		public int TotalDeleted
		{
			get { return totalDeleted; }
			set
			{
				if (value == totalDeleted) return;
				totalDeleted = value;
				OnPropertyChanged("TotalDeleted");
			}
		}

		public int DeleteDuration
		{
			get { return deleteDuration; }
			set
			{
				if (value == deleteDuration) return;
				deleteDuration = value;
				OnPropertyChanged("DeleteDuration");
			}
		}

		public int ProgBarValue
		{
			get { return progBarValue; }
			set
			{
				if (value == progBarValue) return;
				progBarValue = value;
				OnPropertyChanged("ProgBarValue");
			}
		}

		public int ProgBarMax
		{
			get { return progBarMax; }
			set
			{
				if (value == progBarMax) return;
				progBarMax = value;
				OnPropertyChanged("ProgBarMax");
			}
		}

		public bool StartEnabled
		{
			get { return startEnabled; }
			set
			{
				if (value == startEnabled) return;
				startEnabled = value;
				OnPropertyChanged("StartEnabled");
			}
		}
        
		public bool CancelEnabled
		{
			get { return cancelEnabled; }
			set
			{
				if (value == cancelEnabled) return;
				cancelEnabled = value;
				OnPropertyChanged("CancelEnabled");
			}
		}

		public bool ServiceActive
		{
			get { return serviceActive; }
			set
			{
				if (value == serviceActive) return;
				serviceActive = value;
				OnPropertyChanged("ServiceActive");
			}
		}

		public bool ServiceInactive
		{
			get { return serviceInactive; }
			set
			{
				if (value == serviceInactive) return;
				serviceInactive = value;
				OnPropertyChanged("ServiceInactive");
			}
		}

        public bool IsComboBoxEnabled
        {
            get { return isComboBoxEnabled; }
            set
            {
                if (value == isComboBoxEnabled) return;
                isComboBoxEnabled = value;
                OnPropertyChanged("IsComboBoxEnabled");
            }
        }

		public bool TypeAndBench
		{
			get { return typeAndBench; }
			set
			{
				if (value == typeAndBench) return;
				typeAndBench = value;
				OnPropertyChanged("TypeAndBench");
			}
		}

		public ICommand CancelCommand
		{
			get
			{
				if (cancelCommand == null)
				{
					cancelCommand = new RelayCommand(param => CancelDeletion());
				}
				return cancelCommand;
			}
		}

		public ICommand StartCommand
		{
			get
			{
				if (startCommand == null)
				{
					startCommand = new RelayCommand(param => StartDeletion());
				}
				return startCommand;
			}
		}

		public ICommand StartServiceCommand
		{
			get
			{
				if (startServiceCommand == null)
				{
					startServiceCommand = new RelayCommand(param => StartService());
				}
				return startServiceCommand;
			}
		}

		public ICommand StopServiceCommand
		{
			get
			{
				if (stopServiceCommand == null)
				{
					stopServiceCommand = new RelayCommand(param => StopService());
				}
				return stopServiceCommand;
			}
		}

		public ICommand LoadCommand
		{
			get
			{
				if (_loadCommand == null)
				{
					_loadCommand = new RelayCommand(param => Load());
				}
				return _loadCommand;
			}
		}

		public ICommand ClearFilterSingleCommand
		{
			get
			{
				if (_clearFilterSingleCommand == null)
				{
					_clearFilterSingleCommand = new RelayCommand(param => ClearFilterSingle(param.ToString()));
				}
				return _clearFilterSingleCommand;
			}
		}

		public ICommand WildcardFilterCommand
		{
			get
			{
				if (_wildcardFilterCommand == null)
				{
					_wildcardFilterCommand = new RelayCommand(param => WildcardFilter(param.ToString()));
				}
				return _wildcardFilterCommand;
			}
		}

		public ICommand DeleteCommand
		{
			get
			{
				if (_deleteCommand == null)
				{
					_deleteCommand = new RelayCommand(param => StartManualDeletion());
				}
				return _deleteCommand;
			}
		}

		public void StartDeletion()
		{
			// Both a non-zero amount to delete and a non-zero batch size are needed. After that, a
			// confirmation box and the password dialog must both succeed before the Deletion job
			// starts.
			if (UnitsToDelete != 0)
			{
				if (UnitsToDeleteRun != 0)
                {
                    string msg = LangResource.LangResource.DelMsgColConfirm;
					MessageBoxResult result = MessageBox.Show(msg, LangResource.LangResource.DelMsgWarning, MessageBoxButton.OKCancel,
                                                     MessageBoxImage.Warning);
                    if (result == MessageBoxResult.OK)
                    {
                        if (OpenLogin(LangResource.LangResource.DelMsgDelConfirm))
                        {
                            bgw_Operation = "Deletion";
                            bgw.RunWorkerAsync();
                        }
                    }
				}
                else UiMessage.Display(LangResource.LangResource.DelMsgUnitsSpec, "", UiMessage.eType.Info);
			}
            else UiMessage.Display(LangResource.LangResource.DelMsgUnitsDel, "", UiMessage.eType.Info);
		}

		public void CancelDeletion()
		{
			// Only requests cancellation. DelLoop checks for it between batches, so the batch that
			// is running finishes first.
			bgw.CancelAsync();
		}

		public void CheckBackgroundService()
		{
			// Starts the first job of the chain. When it completes, the handler starts Populate.
			bgw_Operation = "Service";
			bgw.RunWorkerAsync();
		}

        public override void UpdateLanguage()
        {
            // Reapplies the localized tab name after the language changes.
            DisplayName = LangResource.LangResource.DelTab;
        }
        #region DeleteHelperMethods

		//method to get information from db and interpolate duration for deletion

		private void GetDeletionInfo()
		{
			// SUM over no rows returns NULL, so each scalar is checked for DBNull before
			// conversion and 0 is used instead.
			SqlCommand delUnitsDbSqlCommand = new SqlCommand("SELECT Sum(UnitsToDelete) FROM TimeLimitsOfTypes");
			// DATEDIFF from midnight to each logged Duration gives that run's length in seconds.
			// The sum is the total deletion time on record.
			SqlCommand durationSqlCommand = new SqlCommand("SELECT SUM(DATEDIFF(S, '00:00:00' , Duration)) FROM DeleteLog");
			// Counts main rows deleted by logged runs, only those with a non-zero DeletedProtocol.
			// This is the divisor for the time estimate.
			SqlCommand totalSqlCommand = new SqlCommand("SELECT Sum(DeletedMain) FROM DeleteLog WHERE DeletedProtocol <> 0");
			durationSqlCommand.Connection = DbCon;
			totalSqlCommand.Connection = DbCon;
			delUnitsDbSqlCommand.Connection = DbCon;
			try
			{
				// Clears the previous database's progress and estimate before the new figures
				// arrive.
				ProgBarValue = 0;
				Cycles = 0;
				DurationInterpolated = new TimeSpan();
				DbCon.Open();
				//get necessary data from db	
				if (delUnitsDbSqlCommand.ExecuteScalar() != DBNull.Value) UnitsToDelete = Convert.ToInt32(delUnitsDbSqlCommand.ExecuteScalar());
				else UnitsToDelete = 0;
				if (durationSqlCommand.ExecuteScalar() != DBNull.Value) DeleteDuration = Convert.ToInt32(durationSqlCommand.ExecuteScalar());
				else DeleteDuration = 0;
				if (totalSqlCommand.ExecuteScalar() != DBNull.Value) TotalDeleted = Convert.ToInt32(totalSqlCommand.ExecuteScalar());
				else TotalDeleted = 0;
				DbCon.Close();
				// The batches of this database start at the first and are counted from its units.
				idxLoop = 0;
				// Assigning the property to itself runs its setter. That recomputes nLoops and
				// Cycles from the new UnitsToDelete now that the index is back at 0.
				UnitsToDeleteRun = UnitsToDeleteRun;
				InterpolateDuration();
			}
			catch (Exception)
			{
                // Any failure while reading is reported together with the server's data source.
                string msg = LangResource.LangResource.DelMsgInfoFail + SqlConBuilder.DataSource;
                UiMessage.Display(msg, msg, UiMessage.eType.Error);
			}
			finally
			{
				if (DbCon.State == ConnectionState.Open) DbCon.Close();
			}
		}

		private bool OpenLogin(string inputString)
		{
			// Shows a modal dialog checked against the configured deletion password. The caller
			// proceeds only if boolLogin is set.
			LoginWindow logWind = new LoginWindow(inputString, App.Settings.DeletionPassword); 
			logWind.ShowDialog();
			return logWind.boolLogin;
		}

		private void InterpolateDuration()
		{
			// The estimate is only changed when both logged figures are non-zero, which avoids a
			// division by zero.
			if (DeleteDuration != 0 & TotalDeleted != 0)
			{
				// Example: 600 seconds over 12000 deleted units is 0.05 seconds per unit, so 5000
				// units to delete gives 250 seconds, shown as 00:04:10.
				double duration = Convert.ToDouble(DeleteDuration) / Convert.ToDouble(TotalDeleted);
				int sec = Convert.ToInt32(UnitsToDelete * duration);
				DurationInterpolated = new TimeSpan(0, 0, sec);
			}
		}

		//service methods

		private void StartService()
		{
			try
			{
				// Stopped, stop-pending and paused services are started. Any other status is
				// reported as already running, and the flags are set either way.
				if (controller.Status.Equals(ServiceControllerStatus.Stopped) || controller.Status.Equals(ServiceControllerStatus.StopPending)
					|| controller.Status.Equals(ServiceControllerStatus.Paused))
					{
					controller.Start();
					ServiceActive = true;
					ServiceInactive = false;
                    string msg = Collector + LangResource.LangResource.DelMsgColStartSuccess + CollectorSource;
                    UiMessage.Display(msg, "", UiMessage.eType.Info);
				}
				else
				{
					ServiceActive = true;
					ServiceInactive = false;
                    string msg = Collector + LangResource.LangResource.DelMsgColStartActive + CollectorSource;
                    UiMessage.Display(msg, "", UiMessage.eType.Info);
				}
			}
			catch (Exception e)
			{
                string msg = Collector + LangResource.LangResource.DelMsgColStartFail + CollectorSource + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, e.Message, UiMessage.eType.Error);
			}
		}

		private void StopService()
		{
			try
			{
				// Running, start-pending and paused services are stopped. Any other status is
				// reported as already stopped.
				if (controller.Status.Equals(ServiceControllerStatus.Running) || controller.Status.Equals(ServiceControllerStatus.StartPending)
					|| controller.Status.Equals(ServiceControllerStatus.Paused))
				{
					controller.Stop();
					ServiceInactive = true;
					ServiceActive = false;
                    string msg = Collector + LangResource.LangResource.DelMsgColStopSuccess + CollectorSource;
                    UiMessage.Display(msg, "", UiMessage.eType.Info);
				}
				else
				{
					ServiceInactive = true;
					ServiceActive = false;
                    string msg = Collector + LangResource.LangResource.DelMsgColStopActive + CollectorSource;
                    UiMessage.Display(msg, "", UiMessage.eType.Info);
				}
			}
			catch (Exception e)
			{
                string msg = Collector + LangResource.LangResource.DelMsgColStopFail + CollectorSource + LangResource.LangResource.AppMsgDetails;
                UiMessage.Display(msg, e.Message, UiMessage.eType.Error);
			}
		}

		//others

		private void shrinkLogfile()
		{
			// Runs the ShrinkLogFile.sql script from the configured scripts folder after a batch
			// deletion ends or is cancelled. Execution failures only show a warning.
			SqlCommand logfileSqlCommand = new SqlCommand();
			logfileSqlCommand.Connection = DbCon;
			FileInfo f = new FileInfo(App.Settings.SqlScripts + "\\CleanupDb\\ShrinkLogFile.sql");
			string script = File.ReadAllText(f.FullName);
			logfileSqlCommand.CommandText = script;
			try
			{
				DbCon.Open();
				logfileSqlCommand.ExecuteNonQuery();
				DbCon.Close();
                UiMessage.Display(LangResource.LangResource.DelMsgLogShrinkSuccess, "", UiMessage.eType.Info);
			}
			catch (Exception e)
			{
                UiMessage.Display(LangResource.LangResource.DelMsgLogShrinkFail + LangResource.LangResource.AppMsgDetails, e.Message, UiMessage.eType.Warning);
			}
			finally
			{
				if (DbCon.State == ConnectionState.Open) DbCon.Close();
			}
		}
		#endregion

		private void LoadTableReferences()
		{
            // Registers the four filter sources. Only TypeID and BenchID later add conditions to
            // the WHERE clause, while all four are read into TestList.
            TableReferences.Add(new ParamDbTableReferences("ResultID", "Id", "Result", "MainData", "Result"));
            TableReferences.Add(new ParamDbTableReferences("TestKindID", "Id", "TestKind", "MainData", "TestKind"));
            TableReferences.Add(new ParamDbTableReferences("TypeID", "Id", "Type", "MainData", "Type"));
            TableReferences.Add(new ParamDbTableReferences("BenchID", "Id", "TestBench", "MainData", "TestBench"));

            // Every key starts with empty filter text so the bound views have an entry before any
            // selection.
            WildcardStringList.Add("ResultID", "");
            WildcardStringList.Add("TestKindID", "");
            WildcardStringList.Add("TypeID", "");
            WildcardStringList.Add("BenchID", "");
		}
		
		private void ClearFilterSingle(string key)
		{
			// Deselects every real item and then selects "*". Each change fires
			// OnViewModelPropertyChanged, so the filter text for the key ends as "*". Single
			// throws unless the list holds exactly one "*" item.
			foreach (IdNameTableItemViewModel testKind in TestList[key].Where(s => s.Name != "*"))
			{
				testKind.IsSelected = false;
			}
			TestList[key].Single(s => s.Name == "*").IsSelected = true;
            OnPropertyChanged("WildcardStringList");
		}

		private void WildcardFilter(string key)
		{
			// An empty pattern changes nothing. Otherwise each item, "*" included, is selected
			// exactly when its name matches, and each change rebuilds the key's filter text.
			if (!string.IsNullOrEmpty(WildcardString))
			{
				Wildcard newWildcard = new Wildcard(WildcardString, RegexOptions.IgnoreCase);
				foreach (IdNameTableItemViewModel testKind in TestList[key])
				{
					if (newWildcard.IsMatch(testKind.Name))
						testKind.IsSelected = true;
					else
						testKind.IsSelected = false;
				}
			}
		}

		private void GetWildcardString(ObservableCollection<IdNameTableItemViewModel> selectionList, string key)
		{
			// Joins selected names in Id order. Example: selected items with Id 3 "B" and Id 1 "A"
			// give "A,B", and no selection gives "".
			string filterString = "";
			List<IdNameTableItemViewModel> selectedList =
				selectionList.Where(c => c.IsSelected == true).OrderBy(c => c.Id).ToList();
			foreach (IdNameTableItemViewModel model in selectedList)
			{
				if (model == selectedList.First()) filterString += model.Name;
				else filterString += "," + model.Name;
			}
			WildcardStringList[key] = filterString;
			OnPropertyChanged("WildcardStringList");
		}

		private string GetSelectionStringItems(ObservableCollection<IdNameTableItemViewModel> selectionList, string key)
		{
			//initialize string
			string SelectionString = "";

			// Builds "<ReferencedColumn> In (id,id,...)". Example: selected Ids 3 and 7 give "...
			// In (3,7)". GetSelectionString only calls it for keys with at least one selected
			// item.
			SelectionString += TableReferences.Single(n => n.BaseTable == key).ReferencedColumn + " In (";
			foreach (IdNameTableItemViewModel testKind in selectionList.Where(c => c.IsSelected == true))
			{
				if (testKind == selectionList.Where(c => c.IsSelected == true).Last())
					SelectionString += testKind.Id + ")";
				else SelectionString += testKind.Id + ",";
			}
			return SelectionString;
		}


		private string GetSelectionString(SortedList<string, ObservableCollection<IdNameTableItemViewModel>> selectionList)
		{

			//initialize string
			string SelectionString = " WHERE Time >= @DateFrom AND Time <= @DateUntil";
			// The dates and serial are passed as parameters, while the Id lists from the filters
			// are written into the text.
			if (!string.IsNullOrEmpty(SerialFilter)) SelectionString += " AND Serial LIKE @Serial";

			List<string> selectedKeys = new List<string>();

            var dictKeys = selectionList.Keys;
		    List<string> listStrings = new List<string>();
		    listStrings.Add("TypeID");
		    listStrings.Add("BenchID");

            // Only TypeID and BenchID are considered. A key whose "*" item is selected, or which
            // has no selection, adds no condition.
            foreach (var key in dictKeys.Intersect(listStrings))
			{
				if (selectionList[key].Any(c => c.IsSelected == true))
				{
					if (selectionList[key].Any(c => c.IsSelected && c.Name == "*")) continue;
					else selectedKeys.Add(key);
				}
			}

			foreach (string key in selectedKeys)
			{
				// Example: TypeID with Ids 3,7 and BenchID with Id 2 give " WHERE Time >=
				// @DateFrom AND Time <= @DateUntil AND <col> In (3,7) AND <col> In (2)".
				if (key == selectedKeys.First()) SelectionString += " AND ";
				SelectionString += GetSelectionStringItems(selectionList[key], key);
				if (key != selectedKeys.Last()) SelectionString += " AND ";
			}

			return SelectionString;
		}

		//method to retrieve data
		private void Populate()
		{
			// Refills the filter lists and the row count on the shared worker.
			bgw_Operation = "Populate";
			bgw.RunWorkerAsync();
		}

		//method for database load of new database
		private void Load()
		{
			// Loads the grid rows that match the current filter on the shared worker.
			bgw_Operation = "Load";
			bgw.RunWorkerAsync();
		}

		//method for manual deletion of selected rows / or all selected after criteria
		private void StartManualDeletion()
		{
			//retrieve select depending on selected rows in gridview or filter criteria
			string selectString = GetSelectedRowsPkIdentString();
			// Rows chosen in the grid take precedence. Only when none are chosen does the filter
			// clause decide what is deleted. The confirmation box shows the chosen clause.
			if (string.IsNullOrEmpty(selectString)) selectString = GetSelectionString(TestList);

            string msg = LangResource.LangResource.DelMsgManualConfirm + "'" + selectString + "'";

			MessageBoxResult result = MessageBox.Show(msg,
												 LangResource.LangResource.DelMsgWarning, MessageBoxButton.OKCancel,
												 MessageBoxImage.Warning);
			if (result == MessageBoxResult.OK)
			{
                if (OpenLogin(LangResource.LangResource.DelMsgDelConfirm))
                {
                    bgw_Operation = "ManualDeletion";
                    bgw.RunWorkerAsync();
                }
			}
		}

		private string GetSelectedRowsPkIdentString()
		{
			string SelectionString = "";
			int rowCount = 0;
			// Example: selected rows with PkIdent 10 and 12 give " WHERE PkIdent IN (10,12)". No
			// selection gives "", which makes callers fall back to the filter clause.
			foreach (DataRowView item in SelectedRows)
			{
				if (rowCount == 0) SelectionString += " WHERE PkIdent IN (";
				if (rowCount == SelectedRows.Count - 1) SelectionString += item.Row["PkIdent"] + ")";
				else SelectionString += item.Row["PkIdent"] + ",";
				rowCount += 1;
			}
			return SelectionString;
		}

		//event handle for message printing in log
		private void OnSqlMessageText(byte errorId, string infoLogMessage, UiResult.eType style)
		{
			// Empty messages are skipped. The part between the first and second colon becomes the
			// short log text, so a logged message must contain a colon.
			if(infoLogMessage != "")
			{
				//trim message
				string[] outputSplit = infoLogMessage.Split(':');
				infoLog.PrintToLog(infoLogMessage, outputSplit[1].Trim(), style);
			}
		}

		private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			// Attached to each filter list before it is filled, so every item's selection changes
			// reach OnViewModelPropertyChanged. Removed items are detached again.
			if (e.NewItems != null && e.NewItems.Count != 0)
			{
				// Attach PropertyChanged event handler to each newly added item
				foreach (IdNameTableItemViewModel newModel in e.NewItems)
					newModel.PropertyChanged += OnViewModelPropertyChanged;
			}
			if (e.OldItems != null && e.OldItems.Count != 0)
			{
				// Remove PropertyChanged event handler from each removed item
				foreach (IdNameTableItemViewModel oldModel in e.OldItems)
					oldModel.PropertyChanged -= OnViewModelPropertyChanged;
			}
		}

		private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			// Only selection changes matter. The item's ParentTable names the TestList key whose
			// filter text is rebuilt.
			if (e.PropertyName == "IsSelected")
			{
				IdNameTableItemViewModel model = sender as IdNameTableItemViewModel;
				string selectedKey = model.ParentTable;
				GetWildcardString(TestList[selectedKey], selectedKey);
			}
		}
	
		#region bgwMethods
	
		//bgw methods
		private void bgw_DoWork(object sender, DoWorkEventArgs e)
		{
			BackgroundWorker worker = sender as BackgroundWorker;
			// Inside DoWork the worker is busy, so Start and the database choice are disabled and
			// Cancel is enabled for the whole job.
			StartEnabled = (!bgw.IsBusy);
            IsComboBoxEnabled = (!bgw.IsBusy);
			CancelEnabled = bgw.IsBusy;
			if (bgw_Operation == "Deletion") DelLoop(worker, e);
			if (bgw_Operation == "Service") CheckService(worker, e);
			if (bgw_Operation == "ManualDeletion") ManualDeletion(worker, e);
			if (bgw_Operation == "Load") LoadFromDatabase(worker, e);
			if (bgw_Operation == "Populate") PopulateObservableCollections(worker, e);
		}

		private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
		{
			// Errors are reported per job. A failed Load or Populate also resets BgwLoop, and a
			// failed service check still goes on to Populate.
			if (e.Error != null)
			{
				if (bgw_Operation == "Deletion" || bgw_Operation == "ManualDeletion")
				{
					if (DbCon.State == ConnectionState.Open) DbCon.Close();
                    UiMessage.Display(LangResource.LangResource.DelMsgDelError + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);
				}
				if (bgw_Operation == "Load" || bgw_Operation == "Populate")
				{
					// The next populate starts from the first table again, as after a finished one.
					BgwLoop = 0;
                    UiMessage.Display(LangResource.LangResource.SqlMsgTableDsFail + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);
				}
				if (bgw_Operation == "Service")
				{
                    UiMessage.Display(LangResource.LangResource.DelMsgColStatusFail + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);
					// The filter lists are filled even when the service status could not be read.
					Populate();
				}
			}
			else if (e.Cancelled)
			{
				// A cancelled batch deletion still shrinks the log, because some batches may
				// already have run.
				if (bgw_Operation == "Deletion")
				{
                    UiMessage.Display(LangResource.LangResource.DelMsgDelCancel, "", UiMessage.eType.Info);
					shrinkLogfile();
				}
			}
			else
			{
				if (bgw_Operation == "Deletion")
				{
                    UiMessage.Display(LangResource.LangResource.DelMsgDelSuccess, "", UiMessage.eType.Info);
					shrinkLogfile();
				}
				if (bgw_Operation == "Service")
				{
					// The result is the bool set by CheckService.
					if ((bool) e.Result) UiMessage.Display(LangResource.LangResource.DelMsgColActive, "", UiMessage.eType.Info);
					if ((bool) e.Result == false) UiMessage.Display(LangResource.LangResource.DelMsgColInactive, "", UiMessage.eType.Info);
	
					Populate();
				}
	
				if (bgw_Operation == "Populate")
				{
                    BgwLoop = 0;
				}
				//spawn resultwindow according to error level
				if (bgw_Operation == "ManualDeletion")
				{
					// The result window is titled by the worst entry in the log that
					// OnSqlMessageText fills: errors first, then warnings, otherwise success.
					if (infoLog.Log.Any(c => c.Type == "Error"))
                    {
                        ResultWindow resultWindow = new ResultWindow(LangResource.LangResource.NewDbMsgResultErrors, infoLog.Log);
                        resultWindow.ShowDialog();
                    }
					else if (infoLog.Log.Any(c => c.Type == "Warning"))
                    {
                        ResultWindow resultWindow = new ResultWindow(LangResource.LangResource.NewDbMsgResultWarnings, infoLog.Log);
                        resultWindow.ShowDialog();
                    }
					else
                    {
                        ResultWindow resultWindow = new ResultWindow(LangResource.LangResource.NewDbMsgResultSuccess, infoLog.Log);
                        resultWindow.ShowDialog();
                    }
				}
			}
			// The worker counts as finished here, so the controls are enabled again. The exception
			// is when Populate was just started above, in which case they stay disabled.
			StartEnabled = (!bgw.IsBusy);
			IsComboBoxEnabled = (!bgw.IsBusy);
			CancelEnabled = bgw.IsBusy;
		}
	
		private void CheckService(BackgroundWorker worker, DoWorkEventArgs e)
		{
			bool active;
			// Running and start-pending both count as active.
			if (controller.Status.Equals(ServiceControllerStatus.Running) || controller.Status.Equals(ServiceControllerStatus.StartPending))
			{
				active = true;
				ServiceActive = active;
			}
			else
			{
				active = false;
				// Assigning the negation sets ServiceInactive to true in this branch.
				ServiceInactive = !active;
			}
			// Passed to the completed handler as e.Result.
			e.Result = active;
		}
	
		private void ManualDeletion(BackgroundWorker worker, DoWorkEventArgs e)
		{
            // The script is read from the startup folder. Its {whereString} placeholder receives
            // the row or filter clause and {DeleteProtocol} receives "True" or "False".
            string path = App.Settings.DbControlStartupPath + "\\SqlScripts\\CleanupDb\\ProcDelete.sql";

			string selectString = GetSelectedRowsPkIdentString();
			if (string.IsNullOrEmpty(selectString)) selectString = GetSelectionString(TestList);

			Parameters = new SortedList<string, string>();
            Parameters.Add("{whereString}", selectString);
			Parameters.Add("{DeleteProtocol}", DeleteProtocol.ToString());
			List<SqlParameter> paramList = new List<SqlParameter>();
			// These supply the values for the @DateFrom, @DateUntil and @Serial names that the
			// filter clause may contain.
			paramList.Add(new SqlParameter("@DateFrom", DateFrom));
			paramList.Add(new SqlParameter("@DateUntil", DateUntil));
			paramList.Add(new SqlParameter("@Serial", SerialFilter ?? ""));
			
			if (!string.IsNullOrEmpty(selectString))
			{
				SqlDbObjectsAccess.ExecuteScriptDeleteDb(SqlConBuilder.ConnectionString, path, paramList, Parameters);
			}
		}
	
		/// <summary>
		/// Runs one stored procedure call per batch from IdxLoop up to nLoops, and refreshes the
		/// logged duration and total after each batch so the time estimate follows real speed.
		/// Starting at IdxLoop lets a cancelled run continue from the batch count it reached.
		/// GetDeletionInfo resets that count to 0.
		/// </summary>
		private void DelLoop(BackgroundWorker worker, DoWorkEventArgs e)
		{
			//set up sqlcommands
			SqlCommand durationSqlCommand = new SqlCommand("SELECT SUM(DATEDIFF(S, '00:00:00' , Duration)) FROM DeleteLog");
			SqlCommand totalSqlCommand = new SqlCommand("SELECT Sum(DeletedMain) FROM DeleteLog WHERE DeletedProtocol <> 0");
			SqlCommand del = new SqlCommand();
			durationSqlCommand.Connection = DbCon;
			totalSqlCommand.Connection = DbCon;
			del.Connection = DbCon;
			del.CommandType = CommandType.StoredProcedure;
			// The procedure variant depends on TypeAndBench, which was set when the database was
			// selected. @del carries the batch size.
			if (TypeAndBench) del.CommandText = "DeleteData_TypeAndBench"; else del.CommandText = "DeleteData";
			del.Parameters.Add("@del", SqlDbType.Int);
			del.Parameters["@del"].Value = UnitsToDeleteRun;
			// Allows up to one hour per batch before the command times out.
			del.CommandTimeout = 3600;	
			//loop deletion process with changed parameters depending on progress
			for (int i = IdxLoop; i < nLoops; i++)
			{
				//stop deletion procedure
				if (worker.CancellationPending)
				{
					// Cancellation is honoured only before a batch starts.
					e.Cancel = true;
					return;
				}
		
				//update loop index property
				IdxLoop = i;
		
				//open connection and delete the next batch of rows
				DbCon.Open();
				// Deletes one batch of up to UnitsToDeleteRun units.
				del.ExecuteNonQuery();
		
				//get updated data from db
				if (durationSqlCommand.ExecuteScalar() != DBNull.Value) 
					DeleteDuration = Convert.ToInt32(durationSqlCommand.ExecuteScalar());
				// As in GetDeletionInfo, a NULL sum leaves the previous figure in place.
				if (totalSqlCommand.ExecuteScalar() != DBNull.Value) 
					TotalDeleted = Convert.ToInt32(totalSqlCommand.ExecuteScalar());
				DbCon.Close();

				//update the interpolated duration with the refreshed figures
				InterpolateDuration();
		
				// The last pass sets the remainder to 0 rather than subtracting, because the final
				// batch can be smaller. Example: 2500 units in runs of 1000 leave 1500 and then
				// 500, and the third pass sets 0.
				if (i != nLoops - 1)
				{
					UnitsToDelete -= UnitsToDeleteRun;
					UnitsDeleted += UnitsToDeleteRun;
				}
				else
				{
					UnitsToDelete = 0;
					DurationInterpolated = new TimeSpan(0, 0, 0);
				}
			}
		}
	
		private void LoadFromDatabase(BackgroundWorker worker, DoWorkEventArgs e)
		{
			// Uses the same clause as row counting and manual deletion, so the grid shows what a
			// filter-based deletion would hit.
			string selectionString = GetSelectionString(TestList);
			
			//build sql select command
			SqlCommand sqlSelect = new SqlCommand();
			sqlSelect.Connection = DbCon;
			sqlSelect.CommandText =
				@"SELECT PkIdent,
                                       Serial,                                                                             
                                       Time,
                                       Type,
                                       TestBench,                                        
                                       Result,                                                                               
                                       TestKind 
                                       
                                FROM MainData " + selectionString;

			// Fills the parameter names in the clause. An unset serial is sent as "" but is only
			// used when the clause contains it.
			sqlSelect.Parameters.AddWithValue("@DateFrom", DateFrom);
			sqlSelect.Parameters.AddWithValue("@DateUntil", DateUntil);
			sqlSelect.Parameters.AddWithValue("@Serial", SerialFilter ?? "");
	
			//fill static datatable
			SqlDataAdapter daSelect = new SqlDataAdapter(sqlSelect);
			//for updates later
			SqlCommandBuilder builder = new SqlCommandBuilder(daSelect);
			// A new table is filled here, apart from the one the grid shows, and reaches the grid
			// through the new view below.
			StaticTable = new DataTable();
			daSelect.Fill(StaticTable);
	
			//bind static Table to dataview and set row number                           
			DView = new DataView(StaticTable);
			// The count is taken from the rows actually loaded.
			RowNumber = DView.Count;
		}
	
		/// <summary>
		/// Reads each referenced lookup table into a DataSet table named after its key and turns
		/// each into an observable filter list with a "*" entry. It then selects the first entry of
		/// the TypeID and BenchID lists and counts the matching MainData rows.
		/// </summary>
		private void PopulateObservableCollections(BackgroundWorker worker, DoWorkEventArgs e)
		{
			//fill dataset with tables according to tablereferences in order to have needed referenced columns
			DataSet customDataSet = new DataSet();
			SqlCommand filterCommand = new SqlCommand();
			filterCommand.Connection = DbCon;

            // initing and filling the observable collections
            for (int i = BgwLoop; i < TableReferences.Count; i++)
            {
                // Starts at BgwLoop, which is 0 unless a previous run has not yet been reset.
                var tableRef = TableReferences[i];
                if (tableRef.BaseTable == "TypeID")
                {
                    // The type table has an extra BaseType column. The bench table has Name, and
                    // the other tables have Text instead.
                    filterCommand.CommandText = "SELECT Id, Name, BaseType FROM " + tableRef.BaseTable + " ORDER BY Id";
                    SqlDataAdapter daFilter = new SqlDataAdapter(filterCommand);
                    daFilter.Fill(customDataSet, tableRef.BaseTable);
                }
                else if (tableRef.BaseTable == "BenchID")
                {
                    filterCommand.CommandText = "SELECT Id, Name FROM " + tableRef.BaseTable + " ORDER BY Id";
                    SqlDataAdapter daFilter = new SqlDataAdapter(filterCommand);
                    daFilter.Fill(customDataSet, tableRef.BaseTable);
                }
                else
                {
                    filterCommand.CommandText = "SELECT Id, Text FROM " + tableRef.BaseTable + " ORDER BY Id";
                    SqlDataAdapter daFilter = new SqlDataAdapter(filterCommand);
                    daFilter.Fill(customDataSet, tableRef.BaseTable);
                }
                // Advances once per table read.
                BgwLoop++;
            }

			foreach (DataTable customDataTable in customDataSet.Tables)
			{
				ObservableCollection<IdNameTableItemViewModel> collection = new ObservableCollection<IdNameTableItemViewModel>();
				// Hooked before any item is added, so every item gets the selection handler.
				collection.CollectionChanged += OnCollectionChanged;
				//filling the observable collections depending on the tables
				if (customDataTable.TableName == "TypeID")
				{
					foreach (DataRow filterRow in customDataTable.Rows)
					{
						IdNameTableItem newItem = new IdNameTableItem((int)filterRow["Id"], (string)filterRow["Name"], (int)filterRow["BaseType"], customDataTable.TableName);
						// A "-" entry from the database serves as the "*" (no restriction) item.
						if (newItem.Name == "-") newItem.Name = "*";
						collection.Add(new IdNameTableItemViewModel(newItem));
					}
					// Without such an entry, a synthetic "*" item with Id -1 is put at the front.
					if (!collection.Any(i => i.Name == "*"))
						collection.Insert(0, new IdNameTableItemViewModel(new IdNameTableItem(-1, "*", customDataTable.TableName)));

					// Replaces an earlier list for the same key or adds a new one.
					if (TestList.ContainsKey(customDataTable.TableName))
						TestList[customDataTable.TableName] = collection;
					else
						TestList.Add(customDataTable.TableName, collection);

				}
				else if (customDataTable.TableName == "BenchID")
				{
					foreach (DataRow filterRow in customDataTable.Rows)
					{
						IdNameTableItem newItem = new IdNameTableItem((int) filterRow["Id"], (string) filterRow["Name"], customDataTable.TableName);
						if (newItem.Name == "-") newItem.Name = "*";
						collection.Add(new IdNameTableItemViewModel(newItem));
					}
					if (!collection.Any(i => i.Name == "*"))
						collection.Insert(0, new IdNameTableItemViewModel(new IdNameTableItem(-1, "*", customDataTable.TableName)));

					if (TestList.ContainsKey(customDataTable.TableName))
						TestList[customDataTable.TableName] = collection;
					else
						TestList.Add(customDataTable.TableName, collection);
				}
				else
				{
					foreach (DataRow filterRow in customDataTable.Rows)
					{
						IdNameTableItem newItem = new IdNameTableItem((int) filterRow["Id"], (string) filterRow["Text"],
						                                              customDataTable.TableName);
						if (newItem.Name == "-") newItem.Name = "*";
						collection.Add(new IdNameTableItemViewModel(newItem));
					}
					if (!collection.Any(i => i.Name == "*"))
						collection.Insert(0, new IdNameTableItemViewModel(new IdNameTableItem(-1, "*", customDataTable.TableName)));

					if (TestList.ContainsKey(customDataTable.TableName))
						TestList[customDataTable.TableName] = collection;
					else
						TestList.Add(customDataTable.TableName, collection);
				}
			}
		    List<string> stringList = new List<string>();
		    stringList.Add("TypeID");
		    stringList.Add("BenchID");
			// Selecting the first item fires the selection handler. That item is the inserted "*"
			// unless the table supplied its own "-" entry.
			foreach (var key in TestList.Keys.Intersect(stringList))
			{
				TestList[key].First().IsSelected = true;
			}
			// The lists were swapped inside the same SortedList, so the change is raised by hand.
			OnPropertyChanged("TestList");
		
			//get actual rownumber depending on filtering
			string selectString = GetSelectionString(TestList);
			
			DataTable RowNumberTable = new DataTable();
			SqlCommand rowNumberCommand = new SqlCommand();
			rowNumberCommand.Connection = DbCon;
			// One query gives the match count and the first and last Time under the current
			// filter.
			rowNumberCommand.CommandText =
				"SELECT Count(PkIdent) As RowNumber, Min(Time) As MinTime, Max(Time) As MaxTime FROM MainData " + selectString;
			rowNumberCommand.Parameters.AddWithValue("@DateFrom", DateFrom);
			rowNumberCommand.Parameters.AddWithValue("@DateUntil", DateUntil);
			rowNumberCommand.Parameters.AddWithValue("@Serial", SerialFilter ?? "");
			
			SqlDataAdapter daFill = new SqlDataAdapter(rowNumberCommand);
			daFill.Fill(RowNumberTable);
			foreach (DataRow rowNumberSql in RowNumberTable.Rows)
			{
				// The dates are replaced by the first and last times found, so the pickers show
				// the real range; an empty result gives NULL here and keeps the dates.
				RowNumber = (int)rowNumberSql["RowNumber"];
				// Replacing DateFrom and DateUntil here also changes the range that later loads
				// and deletions use.
				if (rowNumberSql["MinTime"] != DBNull.Value) DateFrom = (DateTime)rowNumberSql["MinTime"];
				if (rowNumberSql["MaxTime"] != DBNull.Value) DateUntil = (DateTime)rowNumberSql["MaxTime"];
			}


		}
		#endregion
	}
}
