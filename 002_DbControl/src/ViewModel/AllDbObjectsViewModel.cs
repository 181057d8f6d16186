/*
 * Keeps a list of database view models in step with a DbObjectRepository and opens tool workspaces
 * over that list. LoadAllDb reloads the repository from the factory model and starts one shared
 * BackgroundWorker. The worker builds a view model for each repository entry not yet listed and
 * posts it to the UI thread, while listed entries only get a connection check. The bgwOperation
 * string picks the job before each start, and after an error a full load resumes at bgw_loopIndex.
 * Most commands open a workspace only once the list is non-empty.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;
using DbControl.DataAccess;
using DbControl.Model;

#endregion

namespace DbControl.ViewModel
{
    public class AllDbObjectsViewModel : WorkspaceViewModel
    {
        #region Private Members

        private readonly DbObjectRepository _dbObjectRepository;
        /// <summary>
        /// Shared collection of open workspaces; each command that opens a view adds to it and then
        /// selects the new entry through SetActiveWorkspace.
        /// </summary>
        private readonly ObservableCollection<WorkspaceViewModel> _workspaces;
        private readonly FactoryModel _factoryModel;
        private RelayCommand _loadDbCommand;
        private RelayCommand _updatePropertiesCommand;
        private RelayCommand _showTablesCommand;
        private RelayCommand _CleanupDbSettingsCommand;
        private RelayCommand _CleanupDbCommand;
        private RelayCommand _shrinkDbCommand;
        private RelayCommand _newDbCommand;
        private DbObjectViewModel selectedObjectVM;
        private ObservableCollection<DbObjectViewModel> allDbObjects;
        /// <summary>
        /// One worker serves both full and single loads; RunWorkerAsync throws
        /// InvalidOperationException when called while it is busy, so starts have to follow each
        /// other.
        /// </summary>
        private BackgroundWorker bgw = new BackgroundWorker();
        /// <summary>
        /// Set just before each RunWorkerAsync call and read by bgw_DoWork and
        /// bgw_RunWorkerCompleted; "LoadAllDb" and "LoadSingleDb" are the only values used.
        /// </summary>
        private string bgwOperation;
        private bool startEnabled = true;
        private bool cancelEnabled = false;

        #endregion

        #region Public Members

        public DbObjectViewModel SelectedObjectVM
        {
            get { return selectedObjectVM; }
            set
            {
                selectedObjectVM = value;
                OnPropertyChanged("SelectedObjectVM");
            }
        }

        /// <summary>
        /// Returns all db elements
        /// </summary>
        public ObservableCollection<DbObjectViewModel> AllDbObjects
        {
            get { return allDbObjects; }
            set
            {
                allDbObjects = value;
                OnPropertyChanged("AllDbObjects");
            }
        }

        /// <summary>
        /// Both enable flags skip the change notification when the value is unchanged; every worker
        /// start and every completion sets them from bgw.IsBusy.
        /// </summary>
        public bool StartEnabled
        {
            get { return startEnabled; }
            set
            {
                if (value == startEnabled)
                    return;
                startEnabled = value;
                OnPropertyChanged("StartEnabled");
            }
        }

        public bool CancelEnabled
        {
            get { return cancelEnabled; }
            set
            {
                if (value == cancelEnabled)
                    return;
                cancelEnabled = value;
                OnPropertyChanged("CancelEnabled");
            }
        }
        #endregion

        #region Constructor

        /// <summary>
        /// Only the repository is null-checked. The removal handler keeps AllDbObjects in step with
        /// the repository, and the worker events are wired once here so every later RunWorkerAsync
        /// call reuses them.
        /// </summary>
        public AllDbObjectsViewModel(DbObjectRepository dbObjectRepository, ObservableCollection<WorkspaceViewModel> workspaces, FactoryModel factoryModel)
        {
            if (dbObjectRepository == null)
                throw new ArgumentNullException("dbObjectRepository");
            _workspaces = workspaces;
            _factoryModel = factoryModel;
            _dbObjectRepository = dbObjectRepository;
            AllDbObjects = new ObservableCollection<DbObjectViewModel>();
            _dbObjectRepository.DbObjectRemoved += this.OnDbObjectRemovedFromRepository;

            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
            bgw.WorkerSupportsCancellation = true;
        }
        #endregion

        #region Commands

        public ICommand LoadDbCommand
        {
            get
            {
                if (_loadDbCommand == null)
                {
                    // Each command is created on first read and cached, so later reads by bindings
                    // get the same instance.
                    _loadDbCommand = new RelayCommand(param => this.LoadAllDb());
                }
                return _loadDbCommand;
            }
        }

        public ICommand UpdatePropertiesCommand
        {
            get
            {
                if (_updatePropertiesCommand == null)
                {
                    _updatePropertiesCommand = new RelayCommand(param => this.ShowStatistics());
                }
                return _updatePropertiesCommand;
            }
        }

        public ICommand ShowTablesCommand
        {
            get
            {
                if (_showTablesCommand == null)
                {
                    _showTablesCommand = new RelayCommand(param => this.ShowTables());
                }
                return _showTablesCommand;
            }
        }

        public ICommand NewDbCommand
        {
            get
            {
                if (_newDbCommand == null)
                {
                    _newDbCommand = new RelayCommand(param => this.NewDb());
                }
                return _newDbCommand;
            }
        }

        public ICommand ShrinkDbCommand
        {
            get
            {
                if (_shrinkDbCommand == null)
                {
                    _shrinkDbCommand = new RelayCommand(param => this.ShrinkDb());
                }
                return _shrinkDbCommand;
            }
        }

        public ICommand CleanupDbSettingsCommand
        {
            get
            {
                if (_CleanupDbSettingsCommand == null)
                {
                    _CleanupDbSettingsCommand = new RelayCommand(param => this.CleanupDbSettings());
                }
                return _CleanupDbSettingsCommand;
            }
        }

        public ICommand CleanupDbCommand
        {
            get
            {
                if (_CleanupDbCommand == null)
                {
                    _CleanupDbCommand = new RelayCommand(param => this.CleanupDb());
                }
                return _CleanupDbCommand;
            }
        }
        #endregion

        #region Public Methods

        public void LoadAllDb()
        {
            // Entries already in the repository are passed to RemoveDbObjectsFromFactoryModel
            // before LoadDbObjectsFromFactoryModel runs; the count is then read again to decide
            // whether the worker has anything to process.
            if (_dbObjectRepository.DbObjects.Count > 0)
                _dbObjectRepository.RemoveDbObjectsFromFactoryModel(_factoryModel);
            _dbObjectRepository.LoadDbObjectsFromFactoryModel(_factoryModel);

            if (_dbObjectRepository.DbObjects.Count != 0)
            {
                bgwOperation = "LoadAllDb";
                bgw.RunWorkerAsync();
                // IsBusy is already true once RunWorkerAsync returns, so start is disabled and
                // cancel enabled until the completion handler sets them again.
                StartEnabled = !bgw.IsBusy;
                CancelEnabled = bgw.IsBusy;
            }

            else
            {
                string msgTitle = LangResource.LangResource.MLoadDb;
                UiMessage.Display(msgTitle, msgTitle, UiMessage.eType.Warning);
            }
        }

        public void LoadSingleDb(DbObject dbObject)
        {
            // Uses the same worker as LoadAllDb, which would throw if started while a load is
            // running; a running full load walks the repository to its end, new entry included.
            if (bgw.IsBusy)
                return;
            bgwOperation = "LoadSingleDb";
            bgw.RunWorkerAsync(dbObject);
            StartEnabled = !bgw.IsBusy;
            CancelEnabled = bgw.IsBusy;
        }

        private void NewDb()
        {
            // Unlike the other workspace commands, this one opens without needing any loaded
            // database and is given this view model and the repository.
            NewDbTreeViewModel newDBTreeVM = new NewDbTreeViewModel(this, App.ProdDbModTree, _factoryModel, _dbObjectRepository);
            _workspaces.Add(newDBTreeVM);
            SetActiveWorkspace(newDBTreeVM);
        }

        private void ShrinkDb()
        {
            // Each tool workspace below needs at least one loaded database; with an empty list the
            // user gets the load hint instead.
            if (AllDbObjects.Count != 0)
            {
                ShrinkDbTreeViewModel shrinkTreeVM = new ShrinkDbTreeViewModel(this, App.ShrinkDbModTree, _factoryModel, _workspaces);
                _workspaces.Add(shrinkTreeVM);
                SetActiveWorkspace(shrinkTreeVM);
            }
            else
            {
                String msg = LangResource.LangResource.AllDbMsgLoad;
                UiMessage.Display(msg, msg, UiMessage.eType.Info);
            }
            
        }

        private void CleanupDbSettings()
        {
            if (AllDbObjects.Count != 0)
            {
                DeleteSettingsObjectViewModel attoDeleteSqlObjecttViewLM = new DeleteSettingsObjectViewModel(this, _factoryModel, _workspaces);
                _workspaces.Add(attoDeleteSqlObjecttViewLM);
                SetActiveWorkspace(attoDeleteSqlObjecttViewLM);
            }
            else
            {
                String msg = LangResource.LangResource.AllDbMsgLoad;
                UiMessage.Display(msg, msg, UiMessage.eType.Info);
            }
        }

        private void CleanupDb()
        {
            if (AllDbObjects.Count != 0)
            {
                DeleteObjectViewModel attoDeleteSqlObjecttViewLM = new DeleteObjectViewModel(this, _factoryModel);
                _workspaces.Add(attoDeleteSqlObjecttViewLM);
                SetActiveWorkspace(attoDeleteSqlObjecttViewLM);
            }
            else
            {
                String msg = LangResource.LangResource.AllDbMsgLoad;
                UiMessage.Display(msg, msg, UiMessage.eType.Info);
            }
        }
        /// <summary>
        /// Opens a Tab for an instance of AllTablesViewModel
        /// </summary>
        private void ShowTables()
        {
            if (AllDbObjects.Count != 0)
            {
                // The live AllDbObjects collection is passed, not a copy, so databases added later
                // also appear in the tables view.
                AllTablesViewModel dbTablesVm = new AllTablesViewModel(AllDbObjects, _workspaces);
                _workspaces.Add(dbTablesVm);
                SetActiveWorkspace(dbTablesVm);
            }
            else
            {
                String msg = LangResource.LangResource.AllDbMsgLoad;
                UiMessage.Display(msg, msg, UiMessage.eType.Info);
            }
            
        }

        private void ShowStatistics()
        {
            if (AllDbObjects.Count != 0)
            {
                AllDbStatisticsViewModel dbStatisticsVM = new AllDbStatisticsViewModel(AllDbObjects);
                _workspaces.Add(dbStatisticsVM);
                SetActiveWorkspace(dbStatisticsVM);
            }
            else
            {
                String msg = LangResource.LangResource.AllDbMsgLoad;
                UiMessage.Display(msg, msg, UiMessage.eType.Info);
            }
        }

        private void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            // The assert runs only in debug builds; moving the current item of the default
            // collection view selects the workspace in controls bound to that collection.
            Debug.Assert(_workspaces.Contains(workspace));
            var collectionView = CollectionViewSource.GetDefaultView(_workspaces);
            if (collectionView != null)
                collectionView.MoveCurrentTo(workspace);
        }
        protected override void OnDispose()
        {
            // Each listed view model is disposed before the list is emptied.
            foreach (DbObjectViewModel dbOvm in AllDbObjects)
                dbOvm.Dispose();

            AllDbObjects.Clear();
        }

        private void OnDbObjectRemovedFromRepository(object sender, DbObjectRemovedEventArgs e)
        {
            // Removals are matched on Name and DataSource, while loading matches on InitialCatalog
            // and DataSource; Single throws if two listed view models share both values.
            if (AllDbObjects.Any(n => ((n.Name == e.RemovedDbObject.Name) & (n.DataSource == e.RemovedDbObject.DataSource))))
            {
                var removeObj = AllDbObjects.Where(n => ((n.Name == e.RemovedDbObject.Name) & (n.DataSource == e.RemovedDbObject.DataSource))).Single();
                AllDbObjects.Remove(removeObj);
            }
        }

        #endregion

        #region Helper Methods

        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Only one branch runs because bgwOperation holds one value per run; an exception
            // thrown in either job reaches bgw_RunWorkerCompleted as e.Error.
            if (bgwOperation == "LoadAllDb")
                LoadAllDatabases(worker, e);
            if (bgwOperation == "LoadSingleDb")
                LoadSingleDatabase(worker, e);
        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                UiMessage.Display(LangResource.LangResource.AllDbMsgLoadError + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);
                // A failed full load is started again, and because LoadAllDatabases advanced
                // bgw_loopIndex before working on the failing entry, the new run skips it.
                // Example: with three entries and entry 1 throwing, the index is 2 at the error,
                // the restart handles entry 2 and ends at 3, and the success branch resets it to
                // 0.
                if (bgwOperation == "LoadAllDb")
                {
                    bgw.RunWorkerAsync();
                }
            }
            else if (e.Cancelled)
            {
                UiMessage.Display(LangResource.LangResource.AllDbMsgLoadCancel, "", UiMessage.eType.Info);
            }
            else
            {
                // Reset only after a run without error, so the next full load starts at the first
                // repository entry; this branch also runs after a single load.
                bgw_loopIndex = 0;
            }
            // Start and cancel follow the worker, which stays busy only when a full load was
            // restarted above.
            CancelEnabled = bgw.IsBusy;
            StartEnabled = !bgw.IsBusy;
            
        }

        /// <summary>
        /// Position in the repository list reached by the full load; it is kept across worker runs
        /// so a restart after an error continues where the failed run stopped.
        /// </summary>
        int bgw_loopIndex = 0;
        private void LoadAllDatabases(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Snapshot taken once per run on the worker thread; view models queued for adding
            // during this run are not in it, so the checks below see only entries listed before
            // the run began.
            List<DbObjectViewModel> allDbObjectsList = AllDbObjects.ToList();
            for (int i = bgw_loopIndex; i < _dbObjectRepository.DbObjects.Count; i++)
            {
                DbObject obj = _dbObjectRepository.DbObjects[i];
                // Incremented before the entry is processed, so an exception on this entry leaves
                // the index past it.
                bgw_loopIndex++;
                // Entries are keyed by InitialCatalog plus DataSource; a listed match gets a
                // connection check on the worker thread instead of a new view model, and Single
                // throws if the snapshot holds two matches.
                if (!allDbObjectsList.Any(n => ((n.InitialCatalog == obj.InitialCatalog) & (n.DataSource == obj.DataSource))))
                {
                    DbObjectViewModel newVM = new DbObjectViewModel(obj, this._dbObjectRepository);
                    if (newVM != null)
                    {
                        // The view model is built on the worker thread but added through the
                        // dispatcher, because the bound collection has to be changed on the UI
                        // thread; BeginInvoke returns without waiting for the add.
                        System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => AllDbObjects.Add(newVM)));
                    }
                }
                else
                {
                    var singleVM = allDbObjectsList.Where(n => ((n.InitialCatalog == obj.InitialCatalog) & (n.DataSource == obj.DataSource))).Single();
                    singleVM.CheckDbConnection();
                }
            }
        }

        private void LoadSingleDatabase(BackgroundWorker worker, DoWorkEventArgs e)
        {
            List<DbObjectViewModel> allDbObjectsList = AllDbObjects.ToList();
            // The entry is the argument LoadSingleDb passed to RunWorkerAsync; when it is already
            // listed nothing happens, not even a connection check.
            DbObject obj = e.Argument as DbObject;
            if (!allDbObjectsList.Any(n => ((n.InitialCatalog == obj.InitialCatalog) & (n.DataSource == obj.DataSource))))
            {
                DbObjectViewModel newVM = new DbObjectViewModel(obj, this._dbObjectRepository);
                if (newVM != null)
                {
                    System.Windows.Application.Current.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Send, new Action(() => AllDbObjects.Add(newVM)));
                }
            }
        }
        #endregion
    }
}
