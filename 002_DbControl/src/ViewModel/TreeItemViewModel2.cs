/*
 * Builds a tree of view models over the factory model objects by recursing from one root. An
 * FILine node gets its Archive, Collector, ResultDb and Tasks objects as children, an FITasks node
 * gets one child per FITask, and every other type is a leaf. Each node keeps its model object and
 * its parent. Expanding a node also expands its ancestors, and the display name comes from the
 * model's Name or else its InstancePath.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Threading;

using DbControl.Model;
using DbControl.DataAccess;


namespace DbControl.ViewModel
{
    /// <summary>
    /// View model for tree of factories with lines, servers, db, properties etc.
    /// </summary>        
    public class TreeItemViewModel2 : WorkspaceViewModel
    {
        /// <summary>
        /// Public entry point that creates a root with no parent; all deeper nodes come from the
        /// private constructor.
        /// </summary>
        public TreeItemViewModel2(string conString, ISerializableObject serializableObject) : this(conString, serializableObject, null) { }

        private TreeItemViewModel2(string conString, ISerializableObject serializableObject, TreeItemViewModel2 parent)
        {
            _serializableObject = serializableObject;
            // Dispatch uses the runtime type's simple name, so a subclass of FILine or FITasks
            // would become a leaf. Every child object must be non-null, because GetType is called
            // on it.
            Type oType = _serializableObject.GetType();
            Children = new ObservableCollection<TreeItemViewModel2>();
                // add child classes where object is available - possibility to checkbox db,svr,task
                switch (oType.Name)
                {
                    case nameof(FILine):
                        // Each child receives this node as its parent through the constructor, so
                        // the link exists before the child builds its own children.
                        Children.Add(new TreeItemViewModel2(conString, ((FILine)_serializableObject).Archive, this));
                        Children.Add(new TreeItemViewModel2(conString, ((FILine)_serializableObject).Collector, this));
                        Children.Add(new TreeItemViewModel2(conString, ((FILine)_serializableObject).ResultDb, this));
                        Children.Add(new TreeItemViewModel2(conString, ((FILine)_serializableObject).Tasks, this));
                        break;
                    case nameof(FITasks):
                        foreach (FITask task in ((FITasks)_serializableObject).Tasks)
                            Children.Add(new TreeItemViewModel2(conString, task, this));
                        break;
                }
            // The root receives null here.
            _parent = parent;
        }

        public ObservableCollection<TreeItemViewModel2> Children
        {
            get { return children; }
            set
            {
                children = value;
                OnPropertyChanged("Children");
            }
        }

        public TreeItemViewModel2 Parent
        {
            get { return _parent; }
            set
            {
                _parent = value;
                OnPropertyChanged("Parent");
            }
        }

        public string Name
        {
            get
            {
                return GetName();
            }
        }

        public string InstancePath
        {
            get { return _serializableObject.InstancePath; }
            // Writes straight through to the model without a change notification; UpdateLanguage
            // raises InstancePath separately.
            set { _serializableObject.InstancePath = value; }
        }

        // expand items of tree via Databinding
        public bool IsExpanded
        {
            get { return _isExpanded; }
            set
            {
                // Notifies only on a change, but the walk to the parent below runs on every true
                // assignment. So each such set climbs all the way to the root even when the
                // ancestors are already expanded.
                if (value != _isExpanded)
                {
                    _isExpanded = value;
                    OnPropertyChanged("IsExpanded");
                }

                // Expand all the way up to the root.
                if (_isExpanded && _parent != null)
                    _parent.IsExpanded = true;
            }
        }

        
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;

                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }

        ObservableCollection<TreeItemViewModel2> children;
        TreeItemViewModel2 _parent;
        /// <summary>
        /// Public so that callers holding a tree node can reach its model object directly.
        /// </summary>
        public ISerializableObject _serializableObject;
        bool _isExpanded;
        bool _isSelected;
        
        // update all views and class members after event changed model
        public void UpdateModel()
        {
            // Name is computed on every read, so raising it is enough to refresh the label after
            // the model changes.
            OnPropertyChanged("Name");
        }

        public override void UpdateLanguage()
        {
            // Raising both names makes bindings re-read the texts after a language change without
            // rebuilding the tree.
            OnPropertyChanged("InstancePath");
            OnPropertyChanged("Name");
        }
        #region Private helpers

        private string GetName()
        {
            Type oType = _serializableObject.GetType();
            string name = "";
            // Matches on the type name like the constructor does. Every other type, including
            // FITasks, shows its InstancePath.
            if (oType.Name == "FILine")
                name = ((FILine)_serializableObject).Name;
            else if (oType.Name == "FITask")
                name = ((FITask)_serializableObject).Name;
            else
                name = _serializableObject.InstancePath;
            return name;
        }


        #endregion // Private Helpers
    }
}
