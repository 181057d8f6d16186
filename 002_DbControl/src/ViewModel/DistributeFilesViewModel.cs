/*
 * Copies configuration, management and cleanup script files from this machine to each selected
 * remote server on a BackgroundWorker. StartBGW launches the worker, and DoWork runs Distribute
 * over SelectedServers from bgw_loopIndex. The completion handler runs on the UI thread. After an
 * error or a missing remote folder it restarts the worker so the rest of the list is still
 * processed. When the list is done or the run is cancelled, it resets the index, the flags and the
 * buttons. Three flags choose the copied file groups; the picker offers connectable servers other
 * than the local machine.
 */
namespace DbControl.ViewModel
{
	using System;
	using System.Collections.ObjectModel;
	using System.Data;
	using System.Linq;
	using System.Windows.Input;
	using System.ComponentModel;
	using System.Windows.Threading;
	using System.IO;

	using DbControl.Model;
    
	public class DistributeFilesViewModel : WorkspaceViewModel
	{
        #region private constructor
        private FactoryModel _factoryModel;
        public FactoryModel factoryModel
        {
            get { return _factoryModel; }
            set
            {
                _factoryModel = value;
                OnPropertyChanged("factoryModel");
            }
        }
        /// <summary>
        /// Distribute processes these servers in list order and reads them by index.
        /// </summary>
        public ObservableCollection<FIServer> SelectedServers { get; set; }
        /// <summary>
        /// Built fresh on every read from factoryModel.Server, minus the entry named like the local
        /// machine, so model changes show on the next read but each read returns a new collection
        /// instance.
        /// </summary>
        public ObservableCollection<FIServer> Server
        {
            get
            {
                return new ObservableCollection<FIServer>(factoryModel.Server.Where(c => c.Name != Environment.MachineName).ToList());
            }
        }
        #endregion
        #region public properties
        public override string DisplayName { get { return base.DisplayName; } protected set { base.DisplayName = value; OnPropertyChanged("DisplayName"); } }
        #endregion
        #region private members
        private BackgroundWorker bgw = new BackgroundWorker(); //background worker to distribute files
        /// <summary>
        /// Index of the next server to process; it survives worker restarts and goes back to 0 only
        /// when a run reaches the end of the list or is cancelled.
        /// </summary>
        private int bgw_loopIndex = 0;
        private bool bgw_failed = false; //set when a server failed, so the run does not end with the success message
        /// <summary>
        /// Choose which file groups Distribute copies; all three start enabled.
        /// </summary>
        private bool manageFilesFiles = true, sqlScripts = true, factoryDataFile = true;
        private bool startEnabled = true, cancelEnabled = false; //variables to enable or disable the start and cancel button
        #endregion

		#region constructor
		public DistributeFilesViewModel(FactoryModel factoryMod)
		{
			if (factoryMod == null) throw new ArgumentNullException("factoryMod");
			factoryModel = factoryMod;
			SelectedServers = new ObservableCollection<FIServer>();
			DisplayName = LangResource.LangResource.FDTab;
            // The handlers are attached once here and reused by every restart; cancellation
            // support must be on, or CancelAsync throws.
            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
            bgw.WorkerSupportsCancellation = true;
            
		}
		#endregion

		#region public

        public bool ManageFilesFiles
        {
            get { return manageFilesFiles; }
            set
            {
                if (value == manageFilesFiles)
                    return;
                manageFilesFiles = value;
                OnPropertyChanged("ManageFilesFiles");
            }
        }
        public bool SQLScripts
        {
            get { return sqlScripts; }
            set
            {
                if (value == sqlScripts)
                    return;
                sqlScripts = value;
                OnPropertyChanged("SQLScripts");
            }
        }
        public bool FactoryDataFile
        {
            get { return factoryDataFile; }
            set
            {
                if (value == factoryDataFile)
                    return;
                factoryDataFile = value;
                OnPropertyChanged("FactoryDataFile");
            }
        }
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
        private string serviceMessage;
        public string ServiceMessage
        {
            get { return serviceMessage; }
            set
            {
                if (value == serviceMessage)
                    return;
                serviceMessage = value;
                OnPropertyChanged("ServiceMessage");
            }
        }
		#endregion  // public

        #region commands
        RelayCommand startCommand; RelayCommand cancelCommand;
        public ICommand StartCommand { get { if (startCommand == null) { startCommand = new RelayCommand(param => StartBGW()); } return startCommand; } }
        public ICommand CancelCommand { get { if (cancelCommand == null) { cancelCommand = new RelayCommand(param => CancelBGW()); } return cancelCommand; } }
        RelayCommand _selectAllCommand, _clearSelectionCommand;
        public ICommand SelectAllCommand
        {
            get
            {
                if (_selectAllCommand == null)
                {
                    // Selection commands are disabled while the worker runs, so SelectedServers
                    // does not change under the running loop.
                    _selectAllCommand = new RelayCommand(param => SelectAll(), param => !bgw.IsBusy);
                }
                return _selectAllCommand;
            }
        }
        public ICommand ClearSelectionCommand
        {
            get
            {
                if (_clearSelectionCommand == null)
                {
                    _clearSelectionCommand = new RelayCommand(param => ClearSelection(), param => !bgw.IsBusy);
                }
                return _clearSelectionCommand;
            }
        }
        #endregion // Commands

		#region private methods
        //This method starts the distribute files background worker.
        public void StartBGW()
        {
            // The check looks at every server in the model, including the local one and unselected
            // ones; with an empty selection the worker finishes at once and the success message
            // appears.
            if (factoryModel.Server.Any(c => c.CouldConnect == true))
            {
                ServiceMessage = "Distributing files...";
                // RunWorkerAsync throws if the worker is already busy; StartEnabled turns false
                // once DoWork begins.
                bgw.RunWorkerAsync();
            }
            else
                UiMessage.Display("No server connected.", "", UiMessage.eType.Info);
        }
        //This method cancels the background worker.
        public void CancelBGW()
        {
            // This only sets CancellationPending; Distribute checks it before each server, so the
            // copies for the current server still finish.
            bgw.CancelAsync();
        }

        //Implementation of the abstract UpdateLanguage() method from the WorkspaceViewModel.
        public override void UpdateLanguage()
        {
            DisplayName = LangResource.LangResource.FDTab;
        }

        private void SelectAll()
        {
            if (Server.Any(c => c.CouldConnect == true))
            {
                // Adds each connectable server whose name is not already selected, so repeated
                // calls add no duplicates; the notification is raised once per connectable server.
                foreach (FIServer server in Server.Where(c => c.CouldConnect == true))
                {
                    if (!SelectedServers.Any(n => n.Name == server.Name))
                    {
                        SelectedServers.Add(server);
                    }
                    OnPropertyChanged("SelectedServers");
                }
            }
        }
        private void ClearSelection()
        {
            if (SelectedServers.Count != 0)
            {
                SelectedServers.Clear();
                OnPropertyChanged("SelectedServers");
            }
            
        }
		#endregion  // private methods

        #region Backround worker

        //This method will run if the worker has been started.
        private void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            // Start the time-consuming operation.
            BackgroundWorker worker = sender as BackgroundWorker;
            // These run on the worker thread after the worker is marked busy, so Start turns off
            // and Cancel turns on.
            StartEnabled = !bgw.IsBusy;
            CancelEnabled = bgw.IsBusy;
            Distribute(worker, e);
        }
        //This method will distribute all required files.
        private void Distribute(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Starts at bgw_loopIndex, not zero, so a restart after a missing Quavoria folder or
            // an error carries on with the next server instead of repeating earlier ones.
            for (int i = bgw_loopIndex; i < SelectedServers.Count; i++)
            {
                if (worker != null && worker.CancellationPending)
                {
                    e.Cancel = true;
                    return;
                }
                FIServer server = SelectedServers[i];
                // The index moves on before any work for this server, so when its folder is
                // missing or a copy throws, the restart begins with the next one. With servers A,
                // B and C and a failure on B, the index is 2 when the worker stops, and the
                // restart handles only C.
                bgw_loopIndex++;
                string folderPath = "\\\\" + server.Name + "\\Quavoria";
                // A missing Quavoria folder ends this run after a queued message; Result true
                // tells the completion handler to restart the worker for the remaining servers.
                if (!Directory.Exists(folderPath))
                {
                    string msg = server.Name + LangResource.LangResource.FDMsgFolderExist;
                    // Messages go through the UI dispatcher because this code runs on the worker
                    // thread; msg is declared inside the loop, so each queued message keeps its
                    // own text.
                    App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                        new Action(() => UiMessage.Display(msg, msg, UiMessage.eType.Info)));
                    e.Result = true;
                    return;
                }
                // Local paths are mapped onto the remote machine by dropping their first two
                // characters and prefixing the server name: for server SRV1, D:\App\ becomes
                // \\SRV1\App\.
                string pathDbControl = "\\\\" + server.Name + App.Settings.DbControlStartupPath.Substring(2);
                string pathManageFiles = "\\\\" + server.Name + App.Settings.ManageFilesStartupPath.Substring(2);
                string pathSQL = "\\\\" + server.Name + App.Settings.SqlScripts.Substring(2) + "CleanupDb";

                // The target folders are created when absent so the copies below have a
                // destination; CreateDirectory also creates any missing parent folders.
                if (!Directory.Exists(pathDbControl))
                    Directory.CreateDirectory(pathDbControl);
                if (!Directory.Exists(pathManageFiles))
                    Directory.CreateDirectory(pathManageFiles);
                if (!Directory.Exists(pathSQL))
                    Directory.CreateDirectory(pathSQL);
                if (FactoryDataFile)
                {
                    string currentPathFile = "\\\\" + server.Name + App.Settings.DbControlStartupPath.Substring(2) + App.Settings.FactoryDataFile;
                    // Overwrite is on, so an existing file on the server is replaced.
                    File.Copy(App.Settings.DbControlStartupPath + App.Settings.FactoryDataFile, currentPathFile, true);
                    string msg = LangResource.LangResource.FDMsgFile + App.Settings.FactoryDataFile + LangResource.LangResource.FDMsgSuccess + server.Name;
                    App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                        new Action(() => UiMessage.Display("", msg, UiMessage.eType.Info)));
                }
                if (ManageFilesFiles)
                {
                    // Each file keeps its local path on the server, so D:\Files\a.xml becomes
                    // \\SRV1\Files\a.xml; GetFiles without a search option returns only top-level
                    // files, so subfolders are not copied.
                    foreach (string file in Directory.GetFiles(App.Settings.ManageFilesStartupPath))
                    {
                        string currentPathFile = "\\\\" + server.Name + file.Substring(2);
                        File.Copy(file, currentPathFile, true);
                        string msg = LangResource.LangResource.FDMsgFile + Path.GetFileName(file) + LangResource.LangResource.FDMsgManageSuccess + server.Name;
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                            new Action(() => UiMessage.Display("", msg, UiMessage.eType.Info)));
                    }
                }
                if (SQLScripts)
                {
                    foreach (string file in Directory.GetFiles(App.Settings.SqlScripts + "CleanupDb" + "\\"))
                    {
                        string currentPathFile = "\\\\" + server.Name + file.Substring(2);
                        File.Copy(file, currentPathFile, true);
                        string msg = LangResource.LangResource.FDMsgScript + Path.GetFileName(file) + LangResource.LangResource.FDMsgCleanupSuccess + server.Name;
                        App.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send,
                            new Action(() => UiMessage.Display("", msg, UiMessage.eType.Info)));
                    }
                }
            }
            
        }
        //This method will run if the worker has completed.
        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //if an error occur within the BackgroundWorker it will be shown
            if (e.Error != null)
            {
                UiMessage.Display(LangResource.LangResource.FDMsgErrorFiles + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);
                bgw_failed = true;
                // The error ends that run, but bgw_loopIndex already points past the failing
                // server, so the restart continues with the next one, and bgw_failed suppresses
                // the final success message. The worker is no longer busy when this event is
                // raised, so it can be started again here.
                bgw.RunWorkerAsync();
            }
            //Shows a Message if the background has been cancelled 
            else if (e.Cancelled)
            {
                UiMessage.Display(LangResource.LangResource.FDMsgFilesCancel, "", UiMessage.eType.Info);
                // Cancelling resets the index, so the next start begins with the first selected
                // server.
                bgw_loopIndex = 0;
                bgw_failed = false;
                ServiceMessage = "";
                StartEnabled = !bgw.IsBusy;
                CancelEnabled = bgw.IsBusy;
            }
            //if no error occurs the result will be handled
            else
            {
                // Only the missing-folder case sets Result; a null Result means the loop reached
                // the end of the list.
                if (e.Result != null)
                {
                    if ((bool)e.Result)
                    {
                        bgw_failed = true;
                        bgw.RunWorkerAsync();
                    }
                }
                else
                {
                    // At the end of the list the index returns to 0, and the success message shows
                    // only if no server failed during this run, restarts included.
                    bgw_loopIndex = 0;
                    if (!bgw_failed)
                        UiMessage.Display(LangResource.LangResource.FDMsgFilesSuccess, "", UiMessage.eType.Info);
                    bgw_failed = false;
                    ServiceMessage = "";
                    // The worker is no longer busy here, so Start is enabled and Cancel disabled.
                    StartEnabled = !bgw.IsBusy;
                    CancelEnabled = bgw.IsBusy;
                }
            }
        }
        #endregion
	}
}
