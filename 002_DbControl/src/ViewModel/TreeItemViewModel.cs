using System.Collections.ObjectModel;
using System.Linq;
using DbControl.Model;
using System.ComponentModel;
using System.Collections.Generic;
using DbControl.LangResource;

namespace DbControl.ViewModel
{
    /// <summary>
    /// Represents an item in a treeview.
    /// </summary>
    public class TreeItemViewModel : WorkspaceViewModel
    {
        /// <summary>
        /// Built once in the constructor from the module's sub-modules, so later changes to the
        /// module tree are not reflected here.
        /// </summary>
        readonly ReadOnlyCollection<TreeItemViewModel> _children;
        TreeItemViewModel _parent;
        public Module _person;
        /// <summary>
        /// True runs a single script, false walks the children as a batch; set by Execute before
        /// the worker starts and read on the worker thread.
        /// </summary>
        bool ExecuteOrPropagate;
        string _conString;
        BackgroundWorker bgw;
        /// <summary>
        /// Passed to the script calls as they are; no code here fills it, and each child node has
        /// its own list which the batch run uses.
        /// </summary>
        public SortedList<string, string> Parameters;
        // Neccessary to indicate batch result
        bool batchResult;

        string script;
        bool shrinkOrNot;
        bool isExecuted;
        bool hasFailed;
        bool causedWarning;
        bool _isExpanded;
        bool _isSelected;

        // Gets the TreeItemViewModels's children.
        public ReadOnlyCollection<TreeItemViewModel> Children
        {
            get { return _children; }
        }

        //Gets the TreeItemViewModels's parent. 
        public TreeItemViewModel Parent
        {
            get { return _parent; }
        }

        public string ConString
        {
            get { return _conString; }
            set
            {
                _conString = value;
                OnPropertyChanged("ConString");
            }
        }

        // Make the result of a batch egsecution static for views
        // Could be that batch contains silent failure on subtask level
        public bool BatchResult
        {
            get { return batchResult; }
            set
            {
                batchResult = value;
                OnPropertyChanged("BatchResult");
            }
        }

        public TreeItemViewModel(string conString, Module person)
            : this(conString, person, null)
        {
        }

        bool startEnabled = true;
        bool cancelEnabled = false;


        /// <summary>
        /// Recurses through the whole module tree, so every descendant gets its own node, its own
        /// worker and the same connection string.
        /// </summary>
        private TreeItemViewModel(string conString, Module person, TreeItemViewModel parent)
        {
            // Assign Module to TreeViewItem business item
            _person = person;

            // Assign the TreeViewItem the nodes Parent, if null it is the root 
            _parent = parent;

            // Define connection string for setting parameter on script execution
            ConString = conString;

            // Assign the nodes direct underlying nodes - NOT for root 
            _children = new ReadOnlyCollection<TreeItemViewModel>(
                    (from child in _person.SubModules
                     select new TreeItemViewModel(conString, child, this))
                    .ToList<TreeItemViewModel>());

            // Define threaded backgroundworker
            bgw = new BackgroundWorker();
            // Each node owns a worker, so a batch runs on the node it was started on and its
            // children's workers stay idle.
            bgw.DoWork += bgw_DoWork;
            bgw.RunWorkerCompleted += bgw_RunWorkerCompleted;
            bgw.WorkerSupportsCancellation = true;
        }

        #region Presentation Members

        // Gets the display name of the tree item
        public string Name
        {
            get { return _person.Name; }
        }

        // Indicates whether batch module contains MS SQL script
        public string Class
        {
            get { return _person.Class; }
            set { _person.Class = value; }
        }

        // Gets or sets the Item's MS SQL Server instance
        public string Instance
        {
            get { return _person.Instance; }
            set { _person.Instance = value; }
        }

        // Provides full path to MS SQL script
        public string Path
        {
            get { return _person.Path; }
            set { _person.Path = value; }
        }

        public bool BatchActive
        {
            get { return _person.BatchActive; }
            set { _person.BatchActive = value; }
        }

        public string Script
        {
            get { return script; }
            set
            {
                script = value;
                base.OnPropertyChanged("Script");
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
                base.OnPropertyChanged("StartEnabled");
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
                base.OnPropertyChanged("CancelEnabled");
            }
        }

        public bool ShrinkOrNot
        {
            get { return shrinkOrNot; }
            set
            {
                if (value == shrinkOrNot)
                    return;
                shrinkOrNot = value;
                base.OnPropertyChanged("ShrinkOrNot");
            }
        }

        public bool IsExecuted
        {
            get { return isExecuted; }
            set
            {
                if (value == isExecuted)
                    return;
                isExecuted = value;
                base.OnPropertyChanged("IsExecuted");
            }
        }

        public bool HasFailed
        {
            get { return hasFailed; }
            set
            {
                if (value == hasFailed)
                    return;
                hasFailed = value;
                base.OnPropertyChanged("HasFailed");
            }
        }

        public bool CausedWarning
        {
            get { return causedWarning; }
            set
            {
                if (value == causedWarning)
                    return;
                causedWarning = value;
                base.OnPropertyChanged("CausedWarning");
            }
        }

        // Gets/sets whether this TreeViewItem is expanded in tree view.
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Raising only on change avoids a notification storm, but the walk upward still
                // runs so ancestors open even when this node was already expanded.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    this.OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;
            }
        }

        // Gets/sets whether this TreeViewItem is selected.
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }
        #endregion // Presentation Members

        #region Public Methods
        /// <summary>
        /// Only the classes "ExecSqlScript" and "BatchModule" start work; any other class leaves
        /// the worker idle and the buttons reset to enabled start.
        /// </summary>
        public void Execute(bool BoolShrink = false)
        {
            ShrinkOrNot = BoolShrink;
            if (Class == "ExecSqlScript")
            {
                ExecuteOrPropagate = true;
                // RunWorkerAsync throws if this node's worker is still busy, so Start must stay
                // disabled while a run is active.
                bgw.RunWorkerAsync(App.Settings.SqlScripts + Path);
            }
            else if (Class == "BatchModule")
            {
                ExecuteOrPropagate = false;
                bgw.RunWorkerAsync(this.Children);
            }
            // Read right after starting, so IsBusy is true and Start turns off, Cancel on; for an
            // unknown class both stay as Start on, Cancel off.
            StartEnabled = !bgw.IsBusy;
            CancelEnabled = bgw.IsBusy;
        }

        public void StopBGW()
        {
            // Only requests cancellation; a single script keeps running to its end, and a batch
            // stops before its next child.
            bgw.CancelAsync();
        }

        public void ViewScript()
        {
            if (Class == "ExecSqlScript")
            {
                Script = SqlDbObjectsAccess.ReadScript(App.Settings.SqlScripts + Path);
            }
        }

        #endregion // Public Methods

        #region Private Methods
        void bgw_DoWork(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Two separate checks on the same flag, so exactly one branch runs per call.
            if (!ExecuteOrPropagate)
                batchPropagate(worker, e);
            if (ExecuteOrPropagate)
                execScript(worker, e);
        }

        /// <summary>
        /// Runs on the UI thread; an exception from any script in a batch lands here as e.Error and
        /// ends the whole batch.
        /// </summary>
        void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (e.Error != null)
            {
                var title = LangResource.LangResource.TVMsgError;
                UiMessage.Display(title, title, UiMessage.eType.Error);
                BatchResult = false;
            }
            else if (e.Cancelled)
            {
                var title = LangResource.LangResource.TVMsgCancel;
                UiMessage.Display(title, title, UiMessage.eType.Info);
                BatchResult = false;
            }
            else
            {
                var title = LangResource.LangResource.TVMsgSuccess;
                UiMessage.Display(title, title, UiMessage.eType.Info);
                BatchResult = true;
            }

            // Reactivate and deactivate buttons
            StartEnabled = !bgw.IsBusy;
            // IsBusy is still true inside this handler, so these two lines keep Start off and
            // Cancel on until a later change.
            CancelEnabled = bgw.IsBusy;
        }

        void execScript(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Indicates whether script has been executed or not
            IsExecuted = true;
            // The argument is the settings folder joined with Path by plain string concatenation,
            // so the folder setting must end with a separator.
            string script = e.Argument.ToString();

            // Define parameter
            if (!ShrinkOrNot)
                SqlDbObjectsAccess.ExecuteScript(ConString, script, Parameters);
            else
                SqlDbObjectsAccess.ExecuteScriptShrinkDb(ConString, script, Parameters);
        }


        /// <summary>
        /// Depth-first over active children only; an inactive batch module skips its whole subtree
        /// even if entries below it are active.
        /// </summary>
        void batchPropagate(BackgroundWorker worker, DoWorkEventArgs e)
        {
            // Get Paramtereter as they will not be passed by the Script from current level
            var children = e.Argument as ReadOnlyCollection<TreeItemViewModel>;

            // Implement iterative activation of child nodes
            foreach (TreeItemViewModel child in children)
            {
                // Checked before each child at every level, so cancellation takes effect between
                // scripts, never inside one.
                if (worker.CancellationPending)
                {
                    e.Result = child.Name;
                    e.Cancel = true;
                    return;
                }

                // Uses non-short-circuit &, so both sides are always evaluated; with bools the
                // result matches &&.
                if (child.Class == "ExecSqlScript" & child.BatchActive)
                {
                    // Indicates whether script has been executed or not
                    child.IsExecuted = true;

                    // Define parameter
                    if (!ShrinkOrNot)
                        SqlDbObjectsAccess.ExecuteScript(child.ConString, App.Settings.SqlScripts + child.Path, child.Parameters);
                    else
                        SqlDbObjectsAccess.ExecuteScriptShrinkDb(child.ConString, App.Settings.SqlScripts + child.Path, child.Parameters);
                }
                else if (child.Class == "BatchModule" & child.BatchActive)
                {
                    // Propagate the the batch module to concret sql scripts 
                    DoWorkEventArgs newArgument = new DoWorkEventArgs(child.Children);
                    // The nested call gets its own arguments, so a cancel inside it is carried
                    // over to this run here.
                    batchPropagate(worker, newArgument);
                    if (newArgument.Cancel)
                    {
                        e.Cancel = true;
                        return;
                    }
                }
            }
        }

        #endregion // Private Methods
    }
}
