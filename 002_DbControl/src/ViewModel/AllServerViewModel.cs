/*
 * Presents the factory's servers as ServerViewModel rows and runs two long jobs on one
 * BackgroundWorker: pinging every server, and loading disk data for a chart. The constructor wraps
 * each FIServer and immediately starts the ping job. The string bgw_Operation selects which job
 * DoWork runs and which branch the completion handler takes. bgw_loopIndex records how far the
 * loop got, so a failed run is restarted just after the failing item. The chart job opens an
 * AllServerStatisticsViewModel tab on success, while the single-server statistics command loads
 * data and opens a ServerStatisticsViewModel tab on the calling thread.
 */
using DbControl.LangResource;
using DbControl.Model;
using System;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.ComponentModel;
using System.Net.NetworkInformation;

namespace DbControl.ViewModel
{
    public class AllServerViewModel : WorkspaceViewModel
    {
        #region Fields

        /// <summary>
        /// Shared tab collection passed in by the owner; statistics tabs are added to it and
        /// selected through its default collection view.
        /// </summary>
        readonly ObservableCollection<WorkspaceViewModel> _workspaces;
        ObservableCollection<ServerViewModel> _allServers = new ObservableCollection<ServerViewModel>();
        readonly FactoryModel factoryMod;

        private ServerViewModel _selectedServerVM;
        /// <summary>
        /// Snapshot of the servers picked by PlotBarChart; LoadDiskInfo reads it on the worker, and
        /// the chart tab receives it on completion.
        /// </summary>
        private List<ServerViewModel> ObjectVMList;

        private RelayCommand _loadServerCommand;
        private RelayCommand _loadStatisticsCommand;
        private RelayCommand _loadPlotColumnCommand;
        private RelayCommand _checkServerCommand;

        private BackgroundWorker bgw = new BackgroundWorker();
        /// <summary>
        /// Job selector read by DoWork and the completion handler; it must be set before each
        /// RunWorkerAsync call.
        /// </summary>
        private string bgw_Operation;
        private bool _startEnabled = true;
        private bool _cancelEnabled = false;
        /// <summary>
        /// Index of the next item to process, shared by both loops. It is incremented before an
        /// item's work starts, so after a failure it points just past the failing item. It is reset
        /// to 0 only on successful completion.
        /// </summary>
        private int bgw_loopIndex = 0;
        #endregion // Fields

        #region Constructor
        /// <summary>
        /// Only factoryModel is null-checked. The worker handlers are attached before
        /// CreateAllServers so that the ping job it starts reports back.
        /// </summary>
        public AllServerViewModel(ObservableCollection<WorkspaceViewModel> workspaces, FactoryModel factoryModel)
        {
            if (factoryModel == null)
                throw new ArgumentNullException("factoryModel");

            this._workspaces = workspaces;
            this.factoryMod = factoryModel;

            this.bgw.DoWork += bgw_DoWork;
            this.bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
            this.bgw.WorkerSupportsCancellation = true;
            CreateAllServers();
        }

        /// <summary>
        /// Rebuilds the rows from factoryMod.Server and starts a ping job. The old collection is
        /// cleared first so views still bound to it empty out; the setter then raises AllServers
        /// for the new one.
        /// </summary>
        private void CreateAllServers()
        {
            if (this.AllServers.Count != 0)
                this.AllServers.Clear();

            List<ServerViewModel> availableServers = factoryMod.Server.Select(obj => new ServerViewModel(obj)).ToList();
            this.AllServers = new ObservableCollection<ServerViewModel>(availableServers);

            CheckServerAvailabilityBgw();
        }
        #endregion Constructor

        #region public Properties DataGrid ServerView
        public ServerViewModel SelectedServerVM
        {
            get { return _selectedServerVM; }
            set
            {
                _selectedServerVM = value;
                base.OnPropertyChanged("SelectedServerVM");
            }
        }

        public ObservableCollection<ServerViewModel> AllServers
        {
            get { return _allServers; }
            set
            {
                this._allServers = value;
                base.OnPropertyChanged("AllServers");
            }
        }

        /// <summary>
        /// Both flags raise a change event only when the value actually changes.
        /// </summary>
        public bool StartEnabled { get { return _startEnabled; } set { if (value == _startEnabled) return; _startEnabled = value; OnPropertyChanged("StartEnabled"); } }
        public bool CancelEnabled { get { return _cancelEnabled; } set { if (value == _cancelEnabled) return; _cancelEnabled = value; OnPropertyChanged("CancelEnabled"); } }

        #endregion public Properties DataGrid ServerView

        #region ICommand Properties
        /// <summary>
        /// Each command is created on first read and then reused.
        /// </summary>
        public ICommand LoadServerCommand
        {
            get
            {
                if (_loadServerCommand == null)
                {
                    _loadServerCommand = new RelayCommand(param => this.CreateAllServers());
                }
                return _loadServerCommand;
            }
        }

        public ICommand LoadStatisticsCommand
        {
            get
            {
                if (_loadStatisticsCommand == null)
                {
                    _loadStatisticsCommand = new RelayCommand(param => this.LoadStatistics());
                }
                return _loadStatisticsCommand;
            }
        }

        public ICommand LoadPlotColumnCommand
        {
            get
            {
                if (_loadPlotColumnCommand == null)
                {
                    _loadPlotColumnCommand = new RelayCommand(param => this.PlotBarChart());
                }
                return _loadPlotColumnCommand;
            }
        }

        public ICommand CheckServerCommand
        {
            get
            {
                if (_checkServerCommand == null)
                {
                    _checkServerCommand = new RelayCommand(param => this.CheckServerAvailabilityBgw());
                }
                return _checkServerCommand;
            }
        }
        #endregion ICommand Properties

        #region Methods
        /// <summary>
        /// Finds the row by server name; Single throws when no row, or more than one row, has that
        /// name.
        /// </summary>
        public void ChangePropertyCouldConnect(FIServer server, bool couldConnect)
        {
            AllServers.Where(s => s.Name == server.Name).Single().CouldConnect = couldConnect;
        }

        /// <summary>
        /// Needs exactly one row that is both reachable and selected: none or several show the
        /// select message, and an already open tab for that server shows the open message. Drive
        /// data load on the calling thread, and a tab opens only when loading succeeded and found
        /// at least one disk.
        /// </summary>
        private void LoadStatistics()
        {
            if (AllServers.Any(c => c.CouldConnect & c.IsSelected))
            {
                if (AllServers.Where(c => c.CouldConnect & c.IsSelected).Count() == 1)
                {
                    // This local shadows the SelectedServerVM property, which stays unchanged
                    // here.
                    var SelectedServerVM = AllServers.Where(c => c.CouldConnect & c.IsSelected).Single();

                    // Allows only one statistics tab per server, matched by the tab's server name.
                    if (!_workspaces.Any(n => (n as ServerStatisticsViewModel)?.ServerVM.Name == SelectedServerVM.Name))
                    {
                        bool bLoaded = SelectedServerVM.LoadDriveInfo();

                        if (SelectedServerVM.Disks.Count != 0 & bLoaded)
                        {
                            ServerStatisticsViewModel serverStatsVM = new ServerStatisticsViewModel(SelectedServerVM);
                            _workspaces.Add(serverStatsVM);
                            this.SetActiveWorkspace(serverStatsVM);
                        }
                    }
                    else
                        UiMessage.Display(LangResource.LangResource.AllServerMsgOpen, "", UiMessage.eType.Info);
                }
                else
                    UiMessage.Display(LangResource.LangResource.AllServerMsgSelect, "", UiMessage.eType.Info);
            }
            else
                UiMessage.Display(LangResource.LangResource.AllServerMsgSelect, "", UiMessage.eType.Info);
        }

        /// <summary>
        /// With any row selected, only the selected reachable rows are charted; for example, 3
        /// reachable rows with 1 selected gives a list of one. With nothing selected, all reachable
        /// rows are used. The list is filled before the worker starts because LoadDiskInfo reads it
        /// off the UI thread.
        /// </summary>
        private void PlotBarChart()
        {
            if (AllServers.Any(c => c.CouldConnect))
            {
                if (AllServers.Any(c => c.IsSelected))
                    ObjectVMList = AllServers.Where(c => c.CouldConnect & c.IsSelected).ToList();
                else
                    ObjectVMList = AllServers.Where(c => c.CouldConnect).ToList();

                this.bgw_Operation = "PlotBarChart";
                bgw.RunWorkerAsync();
                // IsBusy is already true once RunWorkerAsync returns, so Start is disabled and
                // Cancel enabled until completion.
                StartEnabled = !bgw.IsBusy;
                CancelEnabled = bgw.IsBusy;
            }
            else
                UiMessage.Display(LangResource.LangResource.AllServerMsgSelectAll, "", UiMessage.eType.Info);
        }

        /// <summary>
        /// RunWorkerAsync throws InvalidOperationException while the worker is busy, so callers
        /// depend on StartEnabled being false during a run.
        /// </summary>
        private void CheckServerAvailabilityBgw()
        {
            this.bgw_Operation = "CheckServer";
            bgw.RunWorkerAsync();
            StartEnabled = !bgw.IsBusy;
            CancelEnabled = bgw.IsBusy;
        }

        /// <summary>
        /// Makes the given tab current in the default view of _workspaces, which a bound tab
        /// control follows; the assert checks membership only in debug builds.
        /// </summary>
        private void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            Debug.Assert(this._workspaces.Contains(workspace));
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this._workspaces);
            if (collectionView != null)
                collectionView.MoveCurrentTo(workspace);
        }

        /// <summary>
        /// Disposes every row before emptying the collection.
        /// </summary>
        protected override void OnDispose()
        {
            foreach (ServerViewModel ssVM in this.AllServers)
                ssVM.Dispose();

            this.AllServers.Clear();
        }

        #endregion Methods

        #region BackgroundWorker
        #region DoWork

        /// <summary>
        /// Runs on a thread-pool thread, and exactly one branch applies because bgw_Operation holds
        /// a single value. An exception thrown here reaches the completion handler as e.Error.
        /// </summary>
        void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            if (this.bgw_Operation == "PlotBarChart")
                this.LoadDiskInfo(worker, e);

            if (this.bgw_Operation == "CheckServer")
                this.CheckServerAvailability(worker, e);
        }
        #endregion DoWork

        #region Completed
        /// <summary>
        /// Runs back on the UI thread. On error it reports the failure and restarts the same job,
        /// which resumes at bgw_loopIndex. For example, with three servers a ping exception on
        /// index 1 leaves bgw_loopIndex at 2, so AllServers[1] is marked unreachable and the rerun
        /// starts at index 2.
        /// </summary>
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                if (this.bgw_Operation == "PlotBarChart")
                {
                    UiMessage.Display(LangResource.LangResource.AllServerMsgStatsFail + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);
                }

                if (this.bgw_Operation == "CheckServer")
                {
                    var currentServer = AllServers[bgw_loopIndex - 1];

                    if (currentServer.CouldConnect)
                        currentServer.CouldConnect = false;

                    string msg1 = "Server " + currentServer.Name + LangResource.LangResource.MServerFail + LangResource.LangResource.AppMsgDetails;
                    UiMessage.Display(msg1, e.Error.Message + ". " + e.Error.InnerException, UiMessage.eType.Info);
                }

                bgw.RunWorkerAsync();
            }
            else if (e.Cancelled)
            {
                // A cancelled run leaves bgw_loopIndex and the button states as they are.
                return;
            }
            else
            {
                // Reset so the next job starts at the first item.
                this.bgw_loopIndex = 0;

                if (this.bgw_Operation == "PlotBarChart")
                {
                    UiMessage.Display(LangResource.LangResource.AllServerMsgStatsSuccess, "", UiMessage.eType.Info);
                    AllServerStatisticsViewModel allBarChart = new AllServerStatisticsViewModel(ObjectVMList);
                    _workspaces.Add(allBarChart);
                    this.SetActiveWorkspace(allBarChart);
                }

                if (this.bgw_Operation == "CheckServer")
                { 
                    if (AllServers.Count != 0)
                    {
                        // The all-available message appears only when no row failed; partial
                        // failures give no summary message.
                        if (!AllServers.Any(c => c.CouldConnect == false))
                            UiMessage.Display(LangResource.LangResource.MServerAvail, "", UiMessage.eType.Info);
                    }
                    else
                        UiMessage.Display(LangResource.LangResource.MServerNoAvail, LangResource.LangResource.MServerNoAvail, UiMessage.eType.Info);
                }

                CancelEnabled = bgw.IsBusy;
                StartEnabled = !bgw.IsBusy;
            }
        }
        #endregion Completed

        #region Methods for DoWork
        private void LoadDiskInfo(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // LoadDriveInfo catches its own exceptions and returns false, so one failing server
            // does not stop this loop.
            for (int i = this.bgw_loopIndex; i < ObjectVMList.Count; i++)
            {
                ServerViewModel server = ObjectVMList[i];
                this.bgw_loopIndex = this.bgw_loopIndex + 1;
                server.LoadDriveInfo();
            }
        }

        /// <summary>
        /// Pings each row by name with a 3000 ms timeout, starting at bgw_loopIndex. A timeout
        /// gives a non-Success status and marks the row unreachable. An exception from Send ends
        /// the loop and goes to the completion handler.
        /// </summary>
        private void CheckServerAvailability(BackgroundWorker worker, DoWorkEventArgs e)
        {
            if (AllServers.Count != 0)
            {
                for (int i = this.bgw_loopIndex; i < AllServers.Count; i++)
                {
                    var currentServer = AllServers[i];
                    this.bgw_loopIndex = this.bgw_loopIndex + 1;

                    bool bIsReachable = false;
                    Ping pingSender = new Ping();
                    PingReply reply = pingSender.Send(currentServer.Name, 3000);
                    bIsReachable = (reply.Status == IPStatus.Success);
                    // Set from the worker thread, so the CouldConnect change event is raised on
                    // that thread.
                    currentServer.CouldConnect = bIsReachable;
                }
            }
        }

        #endregion Methods for DoWork
        #endregion

    }
}
