/*
 * Drives the panel for adding a line, a location (server) or a task to the factory. Picking an
 * entry from Modules through SelectedItem swaps Workspace to the matching editor. AddCommand then
 * asks that editor to add its object to the FactoryModel, saves the XML through the owning
 * FactoryTreeViewModel and closes the panel with its Cancel. The tree's current selection reaches
 * this panel through SelectedModel and is passed on to a task editor, which needs it to find the
 * target line.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using DbControl.Model;
using System.Resources;

namespace DbControl.ViewModel
{
    public class FINewItemViewModel : WorkspaceViewModel
    {
        #region Attributes
        private RelayCommand _cancelCommand;
        private RelayCommand _addCommand;
        private readonly FactoryTreeViewModel _factoryTreeViewModel;
        private readonly FactoryModel _factoryModel;
        private TreeItemViewModel2 _selectedModel;
        private FIServer _server;
        #endregion

        #region Properties
        /// <summary>
        /// FactoryTreeViewModel sets this whenever a tree node is selected while the panel is open,
        /// so a task editor that is already shown keeps following the selection.
        /// </summary>
        public TreeItemViewModel2 SelectedModel
        {
            get { return _selectedModel; }
            set
            {
                if (value == _selectedModel)
                    return;
                _selectedModel = value;
                if (Workspace is FITaskViewModel)
                    (Workspace as FITaskViewModel).SelectedModel = value;
                OnPropertyChanged("SelectedModel");
            }
        }
        public FIServer Server
        {
            get { return _server; }
            set
            {
                if (value == _server) return;
                _server = value;
                OnPropertyChanged("Server");
            }
        }
        public List<string> modules;
        public List<string> Modules
        {
            get { return modules; }
            set
            {
                if (modules == value) return;
                modules = value;
                OnPropertyChanged("Modules");
            }
        }

        private string selectedItem;
        public string SelectedItem
        {
            get { return selectedItem; }
            set
            {
                if (value == selectedItem)
                    return;
                selectedItem = value;

                // Entries are compared with the same localized resource strings that fill Modules;
                // a value that matches none of them leaves Workspace as it was.
                if (value == LangResource.LangResource.FILine)
                    GetLineViewModel();
                else if (value == LangResource.LangResource.FILocation)
                    GetLocationViewModel();
                else if (value == LangResource.LangResource.FITask)
                    GetTaskViewModel();

                OnPropertyChanged("SelectedItem");
            }
        }

        private WorkspaceViewModel workspace;
        /// <summary>
        /// Unlike most setters here it has no equality check, so assigning the same editor still
        /// raises the notification.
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
        #endregion

        #region Constructors

        public FINewItemViewModel(TreeItemViewModel2 selectedModel, FactoryModel factoryModel, FactoryTreeViewModel factoryTreeViewModel)
        {
            _selectedModel = selectedModel;
            _factoryModel = factoryModel;

            _factoryTreeViewModel = factoryTreeViewModel;

            // Filled from resource strings; SelectedItem compares the chosen value with these same
            // strings to pick the editor.
            Modules = new List<string>() {
                LangResource.LangResource.FILine,
                LangResource.LangResource.FILocation,
                LangResource.LangResource.FITask
                
            };
        }

        #endregion

        #region Methods
        public ICommand CancelCommand
        {
            get
            {
                if (_cancelCommand == null)
                {
                    _cancelCommand = new RelayCommand(param => Cancel());
                }
                return _cancelCommand;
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

        /// <summary>
        /// Rebuilds the list as a new List instance, because assigning the same reference would be
        /// skipped by the setter's equality check and no change would be raised.
        /// </summary>
        public override void UpdateLanguage()
        {
            Modules = new List<string>() {
                LangResource.LangResource.FILine,
                LangResource.LangResource.FILocation,
                LangResource.LangResource.FITask};
        }

        /// <summary>
        /// Switching to another entry and back builds a fresh editor, which discards anything typed
        /// into the previous one.
        /// </summary>
        private void GetLineViewModel()
        {
            Workspace = new FILineViewModel(_factoryModel, _factoryTreeViewModel);
        }
        
        private void GetLocationViewModel()
        {
            Workspace = new FIServerViewModel(_factoryModel);
        }

        private void GetTaskViewModel()
        {
            // Receives the tree selection current at the time of the pick; later selections arrive
            // through SelectedModel.
            Workspace = new FITaskViewModel(SelectedModel, _factoryModel);
        }

        /// <summary>
        /// The three type checks are independent, but Workspace holds a single editor, so at most
        /// one branch runs; with no editor chosen, nothing happens.
        /// </summary>
        private void Add()
        {
            if (Workspace is FILineViewModel)
            {
                (Workspace as FILineViewModel).AddToFactoryData();
                // Save writes the factory XML after the new object is already in the model, and
                // Cancel then clears Workspace2, which closes this panel.
                _factoryTreeViewModel.Save();
                _factoryTreeViewModel.Cancel();
            }
            if (Workspace is FIServerViewModel)
            {
                (Workspace as FIServerViewModel).AddToFactoryData();
                _factoryTreeViewModel.Save();
                _factoryTreeViewModel.Cancel();
            }
            if (Workspace is FITaskViewModel)
            {                
                // A task can be added only when the selected tree node wraps an FITasks, because
                // FITaskViewModel.AddToFactoryData reads the target line from that object.
                if (SelectedModel != null && SelectedModel._serializableObject is FITasks)
                {
                    MessageBoxResult mesRes = MessageBox.Show(LangResource.LangResource.FILineMsgAddTask, "Info", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                    // Cancelling the confirmation keeps the panel open with its input.
                    if (mesRes == MessageBoxResult.OK)
                    {
                        (Workspace as FITaskViewModel).AddToFactoryData();

                        _factoryTreeViewModel.Save();
                        _factoryTreeViewModel.Cancel();
                    }    
                }
                else
                    UiMessage.Display(LangResource.LangResource.FITaskMsgNoSelect, "", UiMessage.eType.Info);
                
            }
        }

        /// <summary>
        /// Closes the panel by clearing the tree's Workspace2; nothing is added to the model on
        /// this path.
        /// </summary>
        private void Cancel()
        {
            _factoryTreeViewModel.Cancel();
        }

        #endregion
    }
}
