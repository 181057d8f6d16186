/*
 * Hosts the preferences screen as a container of two child pages, a paths page and a
 * statistics-thresholds page, kept in its own Workspaces collection whose default collection view
 * marks the shown page as current. The constructor calls Load, which rebuilds both pages and makes
 * the paths page current. Each page's RequestClose is hooked when the page enters the collection
 * and unhooked when it leaves, so closing a page disposes it and removes it. Save forwards to the
 * paths page only when that page is current and its own save command allows it.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Threading;

using System.Data.SqlClient;

using DbControl.Model;
using System.Linq;

namespace DbControl.ViewModel {
    public class PreferencesViewModel : WorkspaceViewModel {

        #region Private Members

        /// <summary>
        /// Created lazily by the Workspaces getter, which also hooks CollectionChanged; use that
        /// property so the hook is in place.
        /// </summary>
        private ObservableCollection<WorkspaceViewModel> _workspaces;

        // Commands
        private RelayCommand _loadCommand;
        private RelayCommand _saveCommand;

        #endregion

        #region Public Members

        public override String DisplayName {
            get { return base.DisplayName; }
            protected set {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        #endregion

        #region Constructors

        public PreferencesViewModel() {
            DisplayName = LangResource.LangResource.PrefTab;
            Load();
        }

        #endregion

        #region Commands

        public ICommand LoadCommand {
            get {
                if (_loadCommand == null) {
                    // Reloading rebuilds the pages as new instances, so edits held by the old ones
                    // are discarded.
                    _loadCommand = new RelayCommand(param => this.Load());
                }
                return _loadCommand;
            }
        }

        public ICommand SaveCommand {
            get {
                if (_saveCommand == null) {
                    // No CanExecute here; Save consults the paths page's own command instead.
                    _saveCommand = new RelayCommand(param => this.Save());
                }
                return _saveCommand;
            }
        }

        #endregion

        #region Children

        /// <summary>
        /// Returns the user interface workspaces that have been opened or created.
        /// </summary>
        public ObservableCollection<WorkspaceViewModel> Workspaces {
            get {
                if (_workspaces == null) {
                    _workspaces = new ObservableCollection<WorkspaceViewModel>();
                    _workspaces.CollectionChanged += OnWorkspacesChanged;
                }
                return _workspaces;
            }
        }

        /// <summary>
        /// Event handler invoked when the workspace collection changes.
        /// </summary>
        private void OnWorkspacesChanged(object sender, NotifyCollectionChangedEventArgs e) {
            // New pages get the close handler and removed pages lose it, so a page removed by
            // OnWorkspaceRequestClose does not stay subscribed.
            if (e.NewItems != null && e.NewItems.Count != 0)
                foreach (WorkspaceViewModel workspace in e.NewItems)
                    workspace.RequestClose += this.OnWorkspaceRequestClose;

            if (e.OldItems != null && e.OldItems.Count != 0)
                foreach (WorkspaceViewModel workspace in e.OldItems)
                    workspace.RequestClose -= this.OnWorkspaceRequestClose;
        }

        /// <summary>
        /// Event handler invoked when a user interface workspace has been requested to close.
        /// </summary>
        private void OnWorkspaceRequestClose(object sender, EventArgs e) {
            WorkspaceViewModel workspace = sender as WorkspaceViewModel;
            // Disposes before removing; the removal then unhooks the handler through
            // OnWorkspacesChanged.
            workspace.Dispose();
            this.Workspaces.Remove(workspace);
        }

        #endregion

        #region Language Support

        public override void UpdateLanguage() {

            DisplayName = LangResource.LangResource.PrefTab;
            // Each child page updates its own language as well, without being recreated.
            foreach (WorkspaceViewModel w in this.Workspaces) {
                w.UpdateLanguage();
            }
        }

        #endregion

        #region Actions

        private void Save() {

            ICollectionView collection = CollectionViewSource.GetDefaultView(Workspaces);
            Type type = collection.CurrentItem.GetType();

            // Save acts only when the current page is the paths page and its paths are valid. The
            // other pages are not saved here.
            if (type.Name == "AppPathsViewModel") {
                // Whether Save actually runs is left to the paths page's SaveCommand.CanExecute.
                AppPathsViewModel appPathsVM = Workspaces.FirstOrDefault(vm => vm is AppPathsViewModel) as AppPathsViewModel;
                if (appPathsVM.SaveCommand.CanExecute(null))
                    appPathsVM.Save();
            }
        }

        private void Load() {

            // A repeated load replaces the pages instead of adding a second set.
            this.Workspaces.Clear();
            // Show AppPaths
            AppPathsViewModel appPathsVM = new AppPathsViewModel();
            // Pages are added in this order, paths first and thresholds second.
            this.Workspaces.Add(appPathsVM);

            AllStatThresholdsViewModel allStatThresholdsVM = new AllStatThresholdsViewModel();
            this.Workspaces.Add(allStatThresholdsVM);

            // Show Preferences
            AppPathsViewModel appPathsVM2 = Workspaces.FirstOrDefault(vm => vm is AppPathsViewModel) as AppPathsViewModel;
            SetActiveWorkspace(appPathsVM2);
        }

        private void SetActiveWorkspace(WorkspaceViewModel workspace) {
            Debug.Assert(this.Workspaces.Contains(workspace));
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(this.Workspaces);
            if (collectionView != null)
                collectionView.MoveCurrentTo(workspace);
        }

        #endregion

    }
}
