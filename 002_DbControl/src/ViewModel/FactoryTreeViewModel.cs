/*
 * Presents the factory model's lines and tasks as a tree of TreeItemViewModel2 nodes and keeps
 * that tree in step with the model. Collection-change handlers on FactoryModel.Lines and on every
 * line's task list add or remove nodes. Each node's PropertyChanged is hooked, so selecting a node
 * sets SelectedModel and opens a matching editor in Workspace. Workspace2 holds the add-item
 * panel; Save, Delete and the editors all persist through FactoryModel.SaveToXML. Nodes are
 * matched to model objects by name throughout, so line names, and task names within a line, must
 * be unique for the Single lookups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;
using DbControl.DataAccess;
using DbControl.Model;

namespace DbControl.ViewModel
{
    public class FactoryTreeViewModel : WorkspaceViewModel
    {
        #region Attributes

        //button command handling
        private RelayCommand _addCommand;
        private RelayCommand _saveCommand;
        private RelayCommand _deleteCommand;
        private RelayCommand _checkCommand;

        InfoLog infoLog = new InfoLog();

        //data
        private readonly ObservableCollection<WorkspaceViewModel> _workspaces;
        private readonly ModuleTree _modTree;
        private readonly FactoryModel _factoryModel;
        private readonly DbObjectRepository _dbObjectRepository;

        /// <summary>
        /// Its AllDbObjects collection is watched, so that a line's result-database node is
        /// repointed when database objects are added.
        /// </summary>
        private readonly AllDbObjectsViewModel _allDbObjectsVM;

        //properties
        private readonly ObservableCollection<TreeItemViewModel2> _firstGeneration;
        /// <summary>
        /// Top-level nodes, one per line: the lines present at construction first, then lines added
        /// later, appended at the end.
        /// </summary>
        public ObservableCollection<TreeItemViewModel2> FirstGeneration
        {
            get { return _firstGeneration; }
        }

        /// <summary>
        /// Set by OnViewModelPropertyChanged whenever a tree node becomes selected, so it follows
        /// the last node selected.
        /// </summary>
        private TreeItemViewModel2 selectedModel;
        public TreeItemViewModel2 SelectedModel
        {
            get { return selectedModel; }
            set
            {
                selectedModel = value;
                OnPropertyChanged("SelectedModel");
                // Add stores a FINewItemViewModel here and Cancel clears it, so while the add
                // panel is open its selection, and through it a task editor's, follows the tree.
                if (Workspace2 != null)
                    (Workspace2 as FINewItemViewModel).SelectedModel = value;
            }
        }

        private WorkspaceViewModel workspace;
        /// <summary>
        /// Editor for the selected node; a fresh editor view model replaces it on every selection.
        /// </summary>
        public WorkspaceViewModel Workspace
        {
            get { return workspace; }
            set
            {
                workspace = value;
                OnPropertyChanged("Workspace");
            }
        }

        private WorkspaceViewModel workspace2;
        /// <summary>
        /// Add-item panel, kept apart from Workspace so that opening it does not replace the
        /// selected node's editor; null when closed.
        /// </summary>
        public WorkspaceViewModel Workspace2
        {
            get { return workspace2; }
            set
            {
                workspace2 = value;
                OnPropertyChanged("Workspace2");
            }
        }

        /// <summary>
        /// Raises its own change notification after the base setter, so the tab title refreshes
        /// when UpdateLanguage resets it.
        /// </summary>
        public override string DisplayName
        {
            get { return base.DisplayName; }
            protected set
            {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        #endregion
        
        #region Constructors

        public FactoryTreeViewModel(AllDbObjectsViewModel allDbObjectsVM, ModuleTree modTree, FactoryModel factoryModel, DbObjectRepository dbObjectRepository, ObservableCollection<WorkspaceViewModel> workspaces)
        {
            //new Db tab name;
            DisplayName = LangResource.LangResource.NewDbTab;
            _factoryModel = factoryModel;
            _dbObjectRepository = dbObjectRepository;
            _workspaces = workspaces;
            _allDbObjectsVM = allDbObjectsVM;

            _allDbObjectsVM.AllDbObjects.CollectionChanged += OnDatabaseCollectionChanged;

            //tree structure
            _modTree = modTree;

            _firstGeneration = new ObservableCollection<TreeItemViewModel2>();

            // Hooked before the loop. The same handler serves Lines and each line's task list and
            // tells them apart by the type of each item.
            _factoryModel.Lines.CollectionChanged += OnCollectionChanged;
            //the content from the xml is filled inside a treeviewer
            foreach (var line in _factoryModel.Lines)
            {
                // Children already exist right after construction, and AddPropertyChanged hooks
                // each of them recursively, so selecting a nested node such as a task or the
                // result database is also seen.
                var item = new TreeItemViewModel2("", line);
                item.PropertyChanged += OnViewModelPropertyChanged;
                AddPropertyChanged(item.Children);
                _firstGeneration.Add(item);
                //event add/remove task
                line.Tasks.Tasks.CollectionChanged += OnCollectionChanged;
            }
        }
        #endregion

        #region Methods

        /// <summary>
        /// Refreshes every text in this area: the tab title, both open editors, the model through
        /// UpdateInstancePath, and all tree nodes.
        /// </summary>
        public override void UpdateLanguage()
        {
            DisplayName = LangResource.LangResource.NewDbTab;
            if (Workspace != null)
                Workspace.UpdateLanguage();
            if (Workspace2 != null)
                Workspace2.UpdateLanguage();
            _factoryModel.UpdateInstancePath();
            ChangeLanguage(_firstGeneration);
        }

        public void Cancel()
        {
            Workspace2 = null;
        }

        /// <summary>
        /// The selected node's UpdateModel runs before SaveToXML, so its state is in the model
        /// before serialising; with nothing selected, only the XML write happens.
        /// </summary>
        public void Save()
        {
            if (SelectedModel != null)
                SelectedModel.UpdateModel();
            _factoryModel.SaveToXML();
        }

        #endregion

        #region Command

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
        public ICommand AddCommand
        {
            get
            {
                if (_addCommand == null)
                {
                    _addCommand = new RelayCommand(param => Add());
                }
                return _addCommand;
            }
        }
        public ICommand DeleteCommand
        {
            get
            {
                if (_deleteCommand == null)
                {
                    _deleteCommand = new RelayCommand(param => Delete());
                }
                return _deleteCommand;
            }
        }
        public ICommand CheckCommand
        {
            get
            {
                if (_checkCommand == null)
                {
                    _checkCommand = new RelayCommand(param => Check());
                }
                return _checkCommand;
            }
        }

        /// <summary>
        /// Shows the login dialog modally with the configured deletion password and returns its
        /// boolLogin result once the dialog closes.
        /// </summary>
        private bool OpenLogin(string inputString)
        {
            LoginWindow login = new LoginWindow(inputString, App.Settings.DeletionPassword);
            login.ShowDialog();

            return login.boolLogin;
        }

        /// <summary>
        /// Opens a fresh add panel each time, discarding any unfinished one, with the current tree
        /// selection as the task target.
        /// </summary>
        private void Add()
        {
            Workspace2 = new FINewItemViewModel(SelectedModel, _factoryModel, this);
        }

        private void Delete()
        {
            // Nothing happens without a selection or when the login is not confirmed.
            if (SelectedModel != null)
            {
                if (OpenLogin(LangResource.LangResource.FacTreeMsgConfirmDelete))
                {
                    try
                    {
                        if (SelectedModel._serializableObject is FITask)
                        {
                            FITask task = SelectedModel._serializableObject as FITask;
                            // Removing from the model raises CollectionChanged, and
                            // OnCollectionChanged then removes and unhooks the matching node.
                            // Single throws if the task's line name matches zero lines or several,
                            // and the catch below reports that.
                            _factoryModel.Lines.Where(n => n.Name == task.Line).Single().Tasks.Tasks.Remove(task);
                        }
                        // Nodes of other types, such as the result database or the FITasks group,
                        // are not removed, though the XML is still saved.
                        if (SelectedModel._serializableObject is FILine)
                        {
                            FILine line = SelectedModel._serializableObject as FILine;
                            _factoryModel.Lines.Remove(line);
                        }
                        //after all change apply
                        _factoryModel.SaveToXML();
                    }
                    catch (Exception e)
                    {
                        // Any exception, including those from the Single lookups or from
                        // SaveToXML, is shown with the node name instead of propagating.
                        UiMessage.Display("Error", SelectedModel.Name + ": " + e.Message, UiMessage.eType.Error);
                    }
                }
            }
        }

        private void Check()
        {
            _factoryModel.CheckElements();
        }
#endregion

        #region Helpers

        private void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            Debug.Assert(_workspaces.Contains(workspace));

            ICollectionView collectionView = CollectionViewSource.GetDefaultView(_workspaces);
            if (collectionView != null)
                collectionView.MoveCurrentTo(workspace);
        }

        /// <summary>
        /// Walks the whole tree depth-first, so nested children are relabelled too.
        /// </summary>
        private void ChangeLanguage(ObservableCollection<TreeItemViewModel2> pvmList)
        {
            foreach (var pvm in pvmList)
            {
                if (pvm != null)
                    pvm.UpdateLanguage();

                if (pvm.Children.Count != 0)
                    ChangeLanguage(pvm.Children);
            }
        }

        private void OnCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Reset notifications carry neither NewItems nor OldItems, so they leave the tree
            // unchanged.
            if (e.NewItems != null && e.NewItems.Count != 0)
            {
                foreach (var item in e.NewItems)
                {
                    if (item is FILine)
                    {
                        // A new line gets a top-level node, and its task list is hooked so that
                        // later task additions and removals reach this handler too.
                        var pvm = new TreeItemViewModel2("", item as FILine);
                        pvm.PropertyChanged += OnViewModelPropertyChanged;
                        AddPropertyChanged(pvm.Children);
                        FirstGeneration.Add(pvm);
                        (item as FILine).Tasks.Tasks.CollectionChanged += OnCollectionChanged;
                    }
                    if (item is FITask)
                    {
                        var pvm = new TreeItemViewModel2("", item as FITask);
                        pvm.PropertyChanged += OnViewModelPropertyChanged;
                        AddPropertyChanged(pvm.Children);
                        // Example: a task whose Line is Press1 goes under the FITasks child of the
                        // top-level node named Press1. Single throws unless exactly one such line
                        // node and one FITasks child exist.
                        FirstGeneration.Where(n => n.Name == (item as FITask).Line).Single().Children.Where(s => s._serializableObject is FITasks).Single().Children.Add(pvm);
                    }
                }
            }
            if (e.OldItems != null && e.OldItems.Count != 0)
            {
                foreach (var item in e.OldItems)
                {
                    if (item is FILine)
                    {
                        // Line nodes are found by name, so the node's name must still match the
                        // line's name when the line is removed.
                        var pvm = FirstGeneration.Where(n => n.Name == (item as FILine).Name).Single();
                        pvm.PropertyChanged -= OnViewModelPropertyChanged;
                        RemovePropertyChanged(pvm.Children);
                        FirstGeneration.Remove(pvm);
                    }
                    if (item is FITask)
                    {
                        // The node is found by the task's line name and then by task name among
                        // the FITasks children, so two tasks with the same name in one line make
                        // Single throw.
                        var pvm = FirstGeneration.Where(n => n.Name == (item as FITask).Line).Single().Children.Where(s => s._serializableObject is FITasks).Single().Children.Where(s => (s._serializableObject as FITask).Name == (item as FITask).Name).Single();
                        pvm.PropertyChanged -= OnViewModelPropertyChanged;
                        RemovePropertyChanged(pvm.Children);
                        FirstGeneration.Where(n => n.Name == (item as FITask).Line).Single().Children.Where(s => s._serializableObject is FITasks).Single().Children.Remove(pvm);
                    }
                }
            }
        }

        /// <summary>
        /// Only additions are handled. Each new DbObjectViewModel makes the result-database node of
        /// its line point at that line's current ResultDb, so the next selection of that node edits
        /// that object.
        /// </summary>
        private void OnDatabaseCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            if (e.NewItems != null && e.NewItems.Count != 0)
            {
                foreach (DbObjectViewModel viewModel in e.NewItems)
                {
                    var line = viewModel.Line;
                    var db = (FirstGeneration.Where(n => n.Name == line).Single()._serializableObject as FILine).ResultDb;
                    // The child is found by its caption, which is compared with the localized
                    // FIResultDb resource string.
                    FirstGeneration.Where(n => n.Name == line).Single().Children.Where(n => n.Name == LangResource.LangResource.FIResultDb).Single()._serializableObject = db;
                }
            }
        }

        /// <summary>
        /// Recursive; it is called on a node's children, and the caller hooks the node itself.
        /// </summary>
        private void AddPropertyChanged(ObservableCollection<TreeItemViewModel2> pvmList)
        {
            foreach (var pvm in pvmList)
            {
                pvm.PropertyChanged += OnViewModelPropertyChanged;
                if (pvm.Children.Count != 0)
                    AddPropertyChanged(pvm.Children);
            }
        }
        private void RemovePropertyChanged(ObservableCollection<TreeItemViewModel2> pvmList)
        {
            foreach (var pvm in pvmList)
            {
                pvm.PropertyChanged -= OnViewModelPropertyChanged;
                if (pvm.Children.Count != 0)
                    RemovePropertyChanged(pvm.Children);
            }
        }

        /// <summary>
        /// Only IsSelected changes are handled. A node that is deselected leaves SelectedModel
        /// as it is; a selected node becomes SelectedModel and opens its editor.
        /// </summary>
        private void OnViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected" && (sender as TreeItemViewModel2).IsSelected)
            {
                // The setter also passes the node on to an open add panel.
                SelectedModel = sender as TreeItemViewModel2;
                if (SelectedModel.IsSelected)
                {
                    // Each selection builds a new editor view model around the node's model
                    // object. The editors write into that object directly, and the changes reach
                    // the XML on the next Save.
                    try
                    {
                        if (SelectedModel._serializableObject is FICollector)
                        {
                            FICollector collector = SelectedModel._serializableObject as FICollector;
                            FICollectorViewModel work = new FICollectorViewModel(collector, _factoryModel);
                            Workspace = work;
                        }
                        else if (SelectedModel._serializableObject is FIArchive)
                        {
                            FIArchive archive = SelectedModel._serializableObject as FIArchive;
                            FIArchiveViewModel work = new FIArchiveViewModel(archive, _factoryModel);
                            Workspace = work;
                        }
                        else if (SelectedModel._serializableObject is FISqlDb)
                        {
                            FISqlDb resultDb = SelectedModel._serializableObject as FISqlDb;
                            FIResultDbViewModel work = new FIResultDbViewModel(resultDb, _factoryModel, _dbObjectRepository);
                            Workspace = work;
                        }
                        else if (SelectedModel._serializableObject is FITask)
                        {
                            FITask task = SelectedModel._serializableObject as FITask;
                            FITaskViewModel work = new FITaskViewModel(task, _factoryModel);
                            Workspace = work;
                        }
                        else if (SelectedModel._serializableObject is FILine)
                        {
                            FILine line = SelectedModel._serializableObject as FILine;
                            FILineViewModel work = new FILineViewModel(line, _factoryModel, this);
                            Workspace = work;
                        }
                        else if (SelectedModel._serializableObject is FITasks)
                        {
                            // The FITasks group has no editor of its own, so the editor area is
                            // cleared; a node of any type not listed here leaves the previous
                            // editor in place.
                            Workspace = null;
                        }
                    }
                    catch (Exception e1)
                    {
                        // An exception while building an editor is reported with the node name,
                        // and Workspace keeps its previous editor because the assignment is never
                        // reached.
                        UiMessage.Display("Error", SelectedModel.Name + ": " + e1.Message, UiMessage.eType.Error);
                    }
                }
            }
        }
        #endregion

    }

}
