/*
 * Wraps an IdNameTableItem model object and exposes its Id, Name, ParentTable and FilterId through
 * properties that read and write that object directly. Each setter raises a change notification
 * only when the value really differs. Selection, filter and enabled flags are held only in this
 * view model, and IsEnabled starts as true.
 */
using System;
using DbControl.Model;

namespace DbControl.ViewModel
{
    public class IdNameTableItemViewModel : WorkspaceViewModel
    {
        #region Fields

        /// <summary>
        /// Every data property reads and writes this shared model object directly, so any other
        /// holder of the same instance sees the changes at once.
        /// </summary>
        private readonly IdNameTableItem _idTableObject;
        private bool _isSelected;
        private bool _isFiltered;
        private bool _isEnabled = true;

        #endregion Fields

        #region Constructor

        public IdNameTableItemViewModel(IdNameTableItem idTableObject)
        {
			// Rejecting null here keeps every data property getter and setter from failing later
			// on a missing model.
			if (idTableObject == null) throw new ArgumentNullException("idTableObject");

            _idTableObject = idTableObject;
        }
        #endregion Constructor

        #region TableObject Properties

        public int Id
        {
            get { return _idTableObject.Id; }
            set
            {
                // Assigning the current Id returns early, so no PropertyChanged is raised and
                // bound views do not refresh for nothing.
                if (value == _idTableObject.Id) return;          
                _idTableObject.Id = value;
                OnPropertyChanged("Id");
            }
        }

        public string Name
        {
            get { return _idTableObject.Name; }
            set
            {
                // String == compares by value, so setting an equal string, or null over null,
                // raises no notification.
                if (value == _idTableObject.Name) return;
                _idTableObject.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public string ParentTable
        {
            get { return _idTableObject.ParentTable; }
            set 
            {
                if (value == _idTableObject.ParentTable) return;
                _idTableObject.ParentTable = value;
                OnPropertyChanged("ParentTable");
            }
        }

        public int FilterId
        {
            get { return _idTableObject.FilterId; }
            set
            {
                if (value == _idTableObject.FilterId) return;
                _idTableObject.FilterId = value;
                OnPropertyChanged("FilterId");
            }
        }

        #endregion

        #region Presentation Members

        /// <summary>
        /// These presentation flags live only in the view model, so they are not carried into the
        /// model object.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected) return;
                _isSelected = value;
                OnPropertyChanged("IsSelected");
            }
        }
        public bool IsFiltered
        {
            get { return _isFiltered; }
            set
            {
                if (value == _isFiltered) return;
                _isFiltered = value;
                OnPropertyChanged("IsFiltered");
            }
        }
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set
            {
                if (value == _isEnabled) return;
                _isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }
        #endregion
    }
}
