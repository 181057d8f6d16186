/*
 * Builds and coordinates the main window. The constructor restores settings, the info log, two
 * module trees and the factory model from XML files, publishes several of them on App, and creates
 * child view models that share one Workspaces collection. Workspaces added to that collection are
 * wired for closing and selection by its CollectionChanged handler, and SetActiveWorkspace makes
 * one current in the default collection view. UI messages arrive through a UiMessage monitor. They
 * are queued for the status bar, which a two-second timer cycles through, and written to the info
 * log, which saves itself to XML on every change. Switching language updates menu flags, the
 * localization culture and every open workspace in place.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Threading;
using System.Windows.Input;
using System.Windows;
using System.Reflection;

using DbControl.Model;
using DbControl.DataAccess;
using Quavoria.WpfTools.Language;
using WPFLocalizeExtension.Engine;



namespace DbControl.ViewModel
{
    /// <summary>
    /// The ViewModel for the application's main window.
    /// </summary>
    public class MainWindowViewModel : WorkspaceViewModel
    {
        #region Declaration

        /// <summary>
        /// Replaced with a fresh instance on every PickLanguage call.
        /// </summary>
        private LanguageOptions m_languageOption = null;
        /// <summary>
        /// Built from the resource strings at construction; the SelectedLanguage setter rebuilds it
        /// after each switch.
        /// </summary>
        private ObservableCollection<string> languages = new ObservableCollection<string>() { LangResource.LangResource.MnuLangEn, LangResource.LangResource.MnuLangGe };
        /// <summary>
        /// Starts as a literal rather than a resource string, so it need not equal either list
        /// entry until a language is picked.
        /// </summary>
        private string selectedLanguage = "English";
        #endregion

        #region Language properties

        /// <summary>
        /// Set only by PickLanguage, which makes exactly one of them true. Both stay false until
        /// the first call.
        /// </summary>
        private bool langGE;
        private bool langEN;
        private string msg;

        public bool LangGE
        {
            get { return langGE; }
            set
            {
                // These setters have no equality check, so each assignment notifies even when the
                // value is unchanged.
                langGE = value;
                base.OnPropertyChanged("LangGE");
            }
        }

        public bool LangEN
        {
            get { return langEN; }
            set
            {
                langEN = value;
                base.OnPropertyChanged("LangEN");
            }
        }

        // statusbar message
        public string Msg
        {
            get { return msg; }
            set
            {
                msg = value;
                base.OnPropertyChanged("Msg");
            }
        }

        public ObservableCollection<string> Languages
        {
            get { return languages; }
            set
            {
                languages = value;
                base.OnPropertyChanged("Languages");
            }
        }

        public string SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                // A value matching neither resource string is stored and announced without
                // switching language. On a match, the language is applied first. Only then are the
                // list and the stored value rebuilt from the resource strings, so both hold what
                // those strings return after the switch.
                selectedLanguage = value;
                if (selectedLanguage == LangResource.LangResource.MnuLangEn)
                {
                    PickLanguage(LanguageOptions.eLangCode.EN);
                    // A new collection is assigned rather than edited, so the Languages setter
                    // notifies bindings of the re-read entries.
                    Languages = new ObservableCollection<string>() { LangResource.LangResource.MnuLangEn, LangResource.LangResource.MnuLangGe };
                    selectedLanguage = LangResource.LangResource.MnuLangEn;
                }
                if (selectedLanguage == LangResource.LangResource.MnuLangGe)
                {
                    PickLanguage(LanguageOptions.eLangCode.GE);
                    Languages = new ObservableCollection<string>() { LangResource.LangResource.MnuLangEn, LangResource.LangResource.MnuLangGe };
                    selectedLanguage = LangResource.LangResource.MnuLangGe;
                }

                base.OnPropertyChanged("SelectedLanguage");

            }

        }

        #endregion

        #region Info Log Properties

        // Log object for Messages view
        // Messages are also written to DbControlSettings file
        public ObservableCollection<InfoItem> Log
        {
            // Reads through to the InfoLog restored in the constructor, so infoLog must be
            // assigned before the first access.
            get { return infoLog.Log; }
            set
            {
                infoLog.Log = value;
                base.OnPropertyChanged("Log");
            }
        }

        // DbControl Settings
        public DbControlSettings SettingsList
        {
            get { return settingsList; }
            set
            {
                settingsList = value;
                OnPropertyChanged("SettingsList");
            }
        }

        #endregion

        #region View Model Properties

        public AllDbObjectsViewModel AllDbObjectsVM
        {
            get
            {
                return _allDbObjectsVM;
            }
            set
            {
                _allDbObjectsVM = value;
                base.OnPropertyChanged("AllDbObjectsVM");
            }
        }

        public FactoryModel FactoryMod
        {
            get { return factoryMod; }
            set
            {
                factoryMod = value;
                base.OnPropertyChanged("FactoryMod");
            }
        }

        public AllServerViewModel AllServersVM
        {
            get { return allServersVM; }
            set
            {
                allServersVM = value;
                base.OnPropertyChanged("AllServersVM");
            }
        }

        public FactoryTreeViewModel FactoryTreeVM
        {
            get { return factoryTreeVM; }
            set
            {
                factoryTreeVM = value;
                base.OnPropertyChanged("FactoryTreeVM");
            }
        }

        #endregion

        /// <summary>
        /// Creates all of the child workspace view models.
        /// </summary>
        public MainWindowViewModel(bool LoadDb)
        {
            base.DisplayName = Properties.Strings.MainWindowViewModel_DisplayName;

            // setup status message monitor
            UiMessage.AttachMessageMonitor(new UiMessage.OnUiMessageDelegate(OnUiMessageText));
            msgList = new MessagesList();

            // setup timer for iterating messages list and displaying them in statusbar
            dispatcherTimer = new DispatcherTimer();
            dispatcherTimer.Tick += new EventHandler(dispatcherTimer_Tick);
            // Every two seconds the tick puts the next queued message from msgList into the status
            // bar text.
            dispatcherTimer.Interval = new TimeSpan(0, 0, 2);
            dispatcherTimer.Start();

            // setup dbcontrol info log
            InfoLog infolog = new InfoLog();
            // RestoreFromXML returns the instance actually kept; the temporary object only serves
            // to call it.
            infoLog = infolog.RestoreFromXML();
            // From here on, every add, remove or clear on the restored log triggers a full save to
            // XML.
            Log.CollectionChanged += new System.Collections.Specialized.NotifyCollectionChangedEventHandler(OnCollectionChanged);

            // setup list of settings
            SettingsList = new DbControlSettings();
            // The restored object replaces the default one, and only then is it published as
            // App.Settings. Everything below reads its paths from App.Settings, so this order is
            // required.
            SettingsList = SettingsList.RestoreFromXML();
            App.Settings = SettingsList;   // setup as static here, because lot of classes using it

            // setup DbControl db module trees, local copy only in controller, hold original db file name an instance of 
            // module tree to enable restore didn't happen
            App.ProdDbModTree = new ModuleTree(App.Settings.DbControlStartupPath + App.Settings.ProdDbFile);
            App.ProdDbModTree = App.ProdDbModTree.RestoreFromXML();
            App.ProdDbModTree.InstancePath = App.Settings.DbControlStartupPath + App.Settings.ProdDbFile;    // also serializing to this file, won't to it if restore didn't happen

            App.ShrinkDbModTree = new ModuleTree(App.Settings.DbControlStartupPath + App.Settings.ShrinkDbFile);
            App.ShrinkDbModTree = App.ShrinkDbModTree.RestoreFromXML();
            App.ShrinkDbModTree.InstancePath = App.Settings.DbControlStartupPath + App.Settings.ShrinkDbFile;    // also serializing to this file, won't to it if restore didn't happen

            // setup list of factories with lines, servers and other config data
            FactoryMod = new FactoryModel(App.Settings.DbControlStartupPath + App.Settings.FactoryDataFile);
            // Same restore pattern. InstancePath is set again afterwards so the restored model
            // knows its own file.
            FactoryMod = FactoryMod.RestoreFromXML();
            FactoryMod.InstancePath = App.Settings.DbControlStartupPath + App.Settings.FactoryDataFile;
            // These four calls run only after the restore and the path reset, so they act on the
            // loaded data.
            FactoryMod.PropagateLineName();
            FactoryMod.GetLocalServer();
            FactoryMod.GetServer();
            FactoryMod.CheckElements();

            // start view models
            AllServersVM = new AllServerViewModel(Workspaces, FactoryMod);
            _dbObjectRepository = new DbObjectRepository();
            _taskObjectRepository = new TaskObjectRepository();
            // All child view models receive the same Workspaces collection, so workspaces they add
            // are wired by OnWorkspacesChanged like the ones added here.
            AllDbObjectsVM = new AllDbObjectsViewModel(_dbObjectRepository, Workspaces, FactoryMod);
            // The tree view model gets the production module tree; the shrink tree is only kept on
            // App.
            FactoryTreeVM = new FactoryTreeViewModel(AllDbObjectsVM, App.ProdDbModTree, FactoryMod, _dbObjectRepository, Workspaces);
            // LoadAllDb is called only when the caller passes true.
            if (LoadDb) AllDbObjectsVM.LoadAllDb();
        }

        #region Events

        #region Workspaces

        /// <summary>
        /// Handle workspace events
        /// </summary>        
        void OnWorkspacesChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // NewItems and OldItems can each be null depending on the action, for example NewItems
            // on a remove, so both are checked before iterating.
            if (e.NewItems != null && e.NewItems.Count != 0)
                foreach (WorkspaceViewModel workspace in e.NewItems)
                {
                    // Subscribing lets a workspace close itself through RequestClose, and become
                    // active when its IsSelected turns true.
                    workspace.RequestClose += this.OnWorkspaceRequestClose;
                    // - special handling or close of objects/databases, status messages
                    workspace.PropertyChanged += new PropertyChangedEventHandler(OnWorkspaceViewModelPropertyChanged);
                }

            if (e.OldItems != null && e.OldItems.Count != 0)
                foreach (WorkspaceViewModel workspace in e.OldItems)
                {
                    // Unsubscribing with a newly created delegate works because delegates to the
                    // same method on the same target compare equal.
                    workspace.RequestClose -= this.OnWorkspaceRequestClose;
                    // - special handling or close of objects/databases, status messages
                    workspace.PropertyChanged -= new PropertyChangedEventHandler(OnWorkspaceViewModelPropertyChanged);
                }
        }

        void OnWorkspaceViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // VerifyPropertyName runs only in DEBUG builds and checks that the sender really
            // exposes a property with this name.
            var isSelectedPropertyName = "IsSelected";

            (sender as WorkspaceViewModel).VerifyPropertyName(isSelectedPropertyName);

            // Make sure that the property name we're referencing is valid.
            if (e.PropertyName == isSelectedPropertyName)
            {                     
                // Only a change to true activates the workspace; deselection does nothing here.
                if ((sender as WorkspaceViewModel).IsSelected)
                {
                    var workspace = sender as WorkspaceViewModel;
                    this.SetActiveWorkspace(workspace);
                }
            }
        }

        /// <summary>
        /// Dispose and remove a workspace which requested to be closed
        /// </summary>
        void OnWorkspaceRequestClose(object sender, EventArgs e)
        {
            WorkspaceViewModel workspace = sender as WorkspaceViewModel;
            // The workspace is disposed before removal. The removal then fires
            // OnWorkspacesChanged, which detaches this view model's handlers from it.
            workspace.Dispose();
            this.Workspaces.Remove(workspace);
        }

        public ICommand PreferencesCommand
        {
            get
            {
                // Each command here is created on first access and cached in its field, so
                // bindings share one instance.
                if (_preferencesCommand == null)
                {
                    _preferencesCommand = new RelayCommand(param => this.Preferences());                        
                }
                return _preferencesCommand;
            }
        }


        public ICommand ClearLogCommand
        {
            get
            {
                if (_clearLogCommand == null)
                {
                    _clearLogCommand = new RelayCommand(param => this.ClearLog());                        
                }
                return _clearLogCommand;
            }
        }

        public ICommand DistributeCommand
        {
            get
            {
                if (_distributeCommand == null)
                {
                    _distributeCommand = new RelayCommand(param => this.DistributeFile());
                }
                return _distributeCommand;
            }
        }

        public ICommand  PickENCommand
        {
            get
            {
                if (_pickENCommand == null)
                {
                    // The menu commands call PickLanguage directly, bypassing SelectedLanguage, so
                    // selectedLanguage keeps its previous value.
                    _pickENCommand = new RelayCommand(param => this.PickLanguage(LanguageOptions.eLangCode.EN));
                }
                return _pickENCommand;
            }
        }

        public ICommand PickGECommand
        {
            get
            {
                if (_pickGECommand == null)
                {
                    _pickGECommand = new RelayCommand(param => this.PickLanguage(LanguageOptions.eLangCode.GE));
                }
                return _pickGECommand;
            }
        }

        public ICommand InfoCommand
        {
            get
            {
                if (_infoCommand == null)
                {
                    _infoCommand = new RelayCommand(param => this.GetAppInfo());
                }
                return _infoCommand;
            }
        }

        public ICommand SchedulerCommand
        {
            get
            {
                if (_schedulerCommand == null)
                {
                    _schedulerCommand = new RelayCommand(param => this.TaskScheduler());
                }
                return _schedulerCommand;
            }
        }

        #endregion //SwitchPreferencesCommand

        #region Workspaces

        ObservableCollection<WorkspaceViewModel> _workspaces;
        public ObservableCollection<WorkspaceViewModel> Workspaces
        {
            get
            {
                if (_workspaces == null)
                {
                    _workspaces = new ObservableCollection<WorkspaceViewModel>();
                    _workspaces.CollectionChanged += this.OnWorkspacesChanged;
                }
                return _workspaces;
            }
        }

        #endregion // Workspaces

        /// <summary>
        /// Get application version information.
        /// </summary>
        private void GetAppInfo()
        {
            System.Version ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;
            // Requires the assembly to carry both attributes; an empty attribute array would make
            // the [0] index throw.
            AssemblyCopyrightAttribute copyright = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCopyrightAttribute), false)[0] as AssemblyCopyrightAttribute;
            AssemblyCompanyAttribute company = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(AssemblyCompanyAttribute), false)[0] as AssemblyCompanyAttribute;

            // With automatic versioning, Build counts days from the base date and Revision counts
            // two-second steps since midnight. For example, Build 10 and Revision 30 give the base
            // date plus 10 days and 60 seconds.
            System.DateTime buildDate = new System.DateTime(2000, 1, 1).Add(new TimeSpan(TimeSpan.TicksPerDay * ver.Build + TimeSpan.TicksPerSecond * 2 * ver.Revision));
            string appBuildDate = buildDate.ToShortDateString();
            string appInfo = copyright.Copyright + System.Environment.NewLine + company.Company + System.Environment.NewLine + "Version: " + ver.ToString() + System.Environment.NewLine + "Build Date: " + appBuildDate;
            MessageBox.Show(appInfo, "DbControl Version Info", MessageBoxButton.OK, MessageBoxImage.Information);
        }

        /// <summary>
        /// Localization of DbControl application, language will be propagated to every view which is opened, also after it 
        /// is switched in language selection. Main window called from mainviewsmodel directly, all other windows are called by generic data template in apps.xaml
        /// </summary>
        /// <param name="langCode"></param>
        private void PickLanguage(LanguageOptions.eLangCode langCode)
        {

            switch (langCode)
            {
                case LanguageOptions.eLangCode.EN:
                    {
                        // The two flags mirror the chosen code. Any code other than EN or GE falls
                        // back to English.
                        LangEN = true;
                        LangGE = false;
                        break;
                    }
                case LanguageOptions.eLangCode.GE:
                    {
                        LangEN = false;
                        LangGE = true;
                        break;
                    }
                default:
                    {
                        LangEN = true;
                        LangGE = false;
                        break;
                    }
            }


            // create resource files and switch language
            m_languageOption = new LanguageOptions();
            // The SetCulture callback is registered on the new LanguageOptions before its
            // SelectedLanguage is assigned.
            m_languageOption.SetLanguageCb(new LanguageOptions.SetLanguageDelegate(this.SetCulture));
            m_languageOption.SelectedLanguage = langCode;

            // apply language to all open workspaces - not re/creating workspaces and loosing data!
            foreach (WorkspaceViewModel workspVM in this.Workspaces)
            {
                // Open workspaces are updated in place through UpdateLanguage rather than
                // recreated, so their data survives the switch.
                if (workspVM != null)
                    workspVM.UpdateLanguage();
            }

            // apply language to FactoryTreeView - not re/creating tree and loosing data!
            if (FactoryTreeVM != null)
                FactoryTreeVM.UpdateLanguage();
                    
        }

        /// <summary>
        /// Get rid of messages
        /// </summary>
        private void ClearLog()
        {
            // Clearing raises CollectionChanged, so the emptied log is also saved to XML.
            infoLog.Log.Clear();
        }

        /// <summary>
        /// Set up preferences window
        /// </summary>
        private void Preferences()
        {
            // At most one preferences workspace exists: an existing one is reused and only
            // activated.
            PreferencesViewModel workspace = Workspaces.FirstOrDefault(vm => vm is PreferencesViewModel) as PreferencesViewModel;
            if (workspace == null)
            {
                workspace = new PreferencesViewModel();
                Workspaces.Add(workspace);
            }
            SetActiveWorkspace(workspace);
        }

        /// <summary>
        /// Windows TaskScheduler Wrapper
        /// </summary>
        private void TaskScheduler()
        {         
            // Tasks are reloaded from FactoryMod on every call, even when the scheduler workspace
            // already exists.
            _taskObjectRepository.LoadTasks(FactoryMod);

            AllTaskObjectsViewModel workspace = Workspaces.FirstOrDefault(vm => vm is AllTaskObjectsViewModel) as AllTaskObjectsViewModel;
            if (workspace == null)
            {
                workspace = new AllTaskObjectsViewModel(_taskObjectRepository, FactoryMod);
                // Adds through the field directly. It is non-null here because the constructor
                // already read Workspaces, which creates it.
                _workspaces.Add(workspace);
            }
            SetActiveWorkspace(workspace);
        }

        private void SetCulture(CultureInfo ci)
        {
            // apparantly the downside of doing this in code-behind is that the WPF
            // automatic re-evaluation of bindings does not get triggered. Instead one
            // should explicitly notify the MarkupExtension that the language has
            // changed.
            LocalizeDictionary.Instance.Culture = ci;
        }


        private MessagesList msgList;

        private void DistributeFile()
        {
            // Unlike preferences and the scheduler, each call opens a new distribution workspace
            // without looking for an existing one.
            DistributeFilesViewModel workspace = new DistributeFilesViewModel(FactoryMod);
            Workspaces.Add(workspace);
            SetActiveWorkspace(workspace);
        }

        #endregion

        InfoLog infoLog;

        DispatcherTimer dispatcherTimer;

        #region Logging

        // logging event to save messages list to xml and to display new items in statusbar
        private void OnCollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            // Saves the whole log after each change, whatever kind of change it was.
            infoLog.SaveToXML();
        }

        #endregion // Logging

        #region Dispatcher

        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            // Each tick replaces the status bar text with whatever IterateList returns next.
            Msg = msgList.IterateList();
        }

        /// <summary>
        /// Update message properties, display at statusbar, and/or adding them to messages log
        /// </summary>
        /// <param name="statusBarMessage">Message appearing in status bar.</param>
        /// <param name="infoLogMessage">Message printed to log file.</param>        
        private void OnUiMessageText(string statusBarMessage, string infoLogMessage, UiMessage.eType style)
        {
            // An empty string skips that target. A null is not equal to the empty string, so it is
            // passed on.
            if (statusBarMessage != "")
                msgList.AddMessageToList(statusBarMessage);

            if (infoLogMessage != "")
                infoLog.PrintToLog(infoLogMessage, style);
        }

        #endregion

        #region Workspace Routines

        void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            // Debug-only check: callers must add the workspace to Workspaces before activating it.
            Debug.Assert(this.Workspaces.Contains(workspace));

            // The default view is shared by every binding to Workspaces. Moving its current item
            // selects the workspace in any view that follows the current item.
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Workspaces);
            if (collectionView != null)
                collectionView.MoveCurrentTo(workspace);
        }

        #endregion // Workspace Routines

        #region Fields

        private RelayCommand _preferencesCommand;
        private RelayCommand _clearLogCommand;
        private RelayCommand _distributeCommand;
        private RelayCommand _pickENCommand;
        private RelayCommand _pickGECommand;
        private RelayCommand _infoCommand;
        private RelayCommand _schedulerCommand;

        // application settings
        private DbControlSettings settingsList;

        // main entry for view models, and therefore model classes
        private AllDbObjectsViewModel _allDbObjectsVM;
        private FactoryModel factoryMod;
        private AllServerViewModel allServersVM;
        private FactoryTreeViewModel factoryTreeVM;
        private TaskObjectRepository _taskObjectRepository;
        private DbObjectRepository _dbObjectRepository;

        #endregion
    }
}
