/*
 * Base for view models that can ask to be closed or can toggle expansion. CloseCommand raises
 * RequestClose, and ToggleCommand flips IsExpanded. IsExpanded lives in App.IsExpanded, so every
 * instance shares one value instead of keeping its own.
 */
using System;
using System.Windows.Input;
using System.ComponentModel.Design;
using System.Windows;

namespace DbControl.ViewModel
{
    /// <summary>
    /// Defines a workspace.
    /// </summary>
    public abstract class WorkspaceViewModel : ViewModelBase
    {
        #region Constructors

        protected WorkspaceViewModel()
        {
        }

        #endregion

        #region Commands

        public ICommand CloseCommand
        {
            get
            {
                // Each command is built on first read and then reused, so bindings get one
                // instance per view model.
                if (_closeCommand == null)
                    _closeCommand = new RelayCommand(param => this.OnRequestClose());
                return _closeCommand;
            }
        }

        RelayCommand _closeCommand;

        public ICommand ToggleCommand
        {
            get
            {
                if (_toggleCommand == null)
                    _toggleCommand = new RelayCommand(param => this.Toggle());
                return _toggleCommand;
            }
        }

        RelayCommand _toggleCommand;
        #endregion // Commands

        bool _isSelected;

        public event EventHandler RequestClose;

        public bool IsExpanded
        {
            get { return App.IsExpanded; }
            // Only the instance whose setter runs raises IsExpanded; other instances reading the
            // shared value are not notified.
            set
            {
                App.IsExpanded = value;
                base.OnPropertyChanged("IsExpanded");
            }
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                this.OnPropertyChanged("IsSelected");
            }
        }

        public void Toggle()
        {
            this.IsExpanded = !this.IsExpanded;
        }

        #region Private Methods

        private void OnRequestClose()
        {
            // Copying the handler first means a subscriber that leaves between the null check and
            // the call cannot cause a null reference.
            EventHandler handler = this.RequestClose;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        #endregion  

        /// <summary>
        /// Does nothing here; derived view models may override it.
        /// </summary>
        public virtual void UpdateLanguage()
        {
        }
    }
}
