/*
 * Edits an FITask, either one selected in the factory tree or a new one for the add-item panel.
 * Name, Type and Location write straight into the task. For a new task, SelectedModel must be a
 * tree node that wraps a line's FITasks. AddToFactoryData takes the line name from that node and
 * then appends the task to that line's task list.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DbControl.Model;

namespace DbControl.ViewModel
{
    public class FITaskViewModel : WorkspaceViewModel
    {
        #region Attributes
        private readonly FactoryModel _factoryModel;
        private TreeItemViewModel2 _selectedModel;
        #endregion
        #region Properties
        public TreeItemViewModel2 SelectedModel
        {
            get { return _selectedModel; }
            set
            {
                if (value == _selectedModel)
                    return;
                _selectedModel = value;
                OnPropertyChanged("SelectedModel");
            }
        }
        private FITask _task;
        public FITask Task
        {
            get { return _task; }
            set
            {
                if (value == _task) return;
                _task = value;
                OnPropertyChanged("Task");
            }
        }
        public ObservableCollection<FIServer> Servers
        {
            get { return _factoryModel.Server; }
        }
        #endregion
        /// <summary>
        /// Editor for an existing task. SelectedModel stays null here, and AddToFactoryData, which
        /// needs it, is called in this code only on editors made by the other constructor.
        /// </summary>
        public FITaskViewModel(FITask task, FactoryModel factoryModel)
        {
            _factoryModel = factoryModel;
            _task = task;
        }

        public FITaskViewModel(TreeItemViewModel2 selectedModel, FactoryModel factoryModel)
        {
            _factoryModel = factoryModel;
            _selectedModel = selectedModel;
            Task = new FITask();
            IsNewTask = true;
        }

        #region Methods
        #region Getset Attributes
        private bool _isNewTask;
        public bool IsNewTask
        {
            get { return _isNewTask; }
            set
            {
                if (value == _isNewTask) return;
                _isNewTask = value;
                OnPropertyChanged("IsNewTask");
            }
        }
        public string Name
        {
            get { return Task.Name; }
            set
            {
                if (value == Task.Name) return;
                Task.Name = value;
                OnPropertyChanged("Name");
            }
        }
        public TaskType Type
        {
            get { return Task.Type; }
            set
            {
                if (value == Task.Type) return;
                Task.Type = value;
                OnPropertyChanged("Type");
            }
        }
        public FIServer Location
        {
            get { return Task.Location; }
            set
            {
                if (value == Task.Location) return;
                Task.Location = value;
                OnPropertyChanged("Location");
            }
        }
        #endregion

        public void AddToFactoryData()
        {
            // The line name is copied into the task first, because the lookup below and the tree
            // handler in FactoryTreeViewModel both find the task's line through Task.Line.
            Task.Line = (_selectedModel._serializableObject as FITasks).Line;
            // Single requires exactly one line with that name and throws otherwise. Adding to the
            // task list raises its CollectionChanged, which inserts the new tree node.
            _factoryModel.Lines.Where(n => n.Name == Task.Line).Single().Tasks.Tasks.Add(Task);
        }
        #endregion
    }
}
