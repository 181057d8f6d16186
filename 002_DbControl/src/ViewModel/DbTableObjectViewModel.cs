/*
 * Wraps one DbTableObject model so a view can bind to its name, owner and row count, plus a
 * selection flag held only in the view model. Each setter writes through to the wrapped model and
 * raises a change notification only when the new value differs, so assigning the same value again
 * stays silent.
 */
using System.Data.SqlClient;
using DbControl.Model;
using DbControl.LangResource;

namespace DbControl.ViewModel
{
    /// <summary>
    /// ViewModel for each DbTableObject object.
    /// </summary>
    public class DbTableObjectViewModel : WorkspaceViewModel
    {

        /// <summary>
        /// Fixed at construction. Name, Owner and Rows read and write this object directly, so
        /// edits land in the model itself.
        /// </summary>
        private readonly DbControl.Model.DbTableObject _sqlObject;
        private bool _isSelected;

        #region Constructor

        public DbTableObjectViewModel(DbControl.Model.DbTableObject sqlObject)
        {
            // A null model would make every model-backed getter throw, so it is rejected here
            // instead.
            if (sqlObject == null)
                throw new System.ArgumentNullException("sqlObject");

            _sqlObject = sqlObject;
        }

        #endregion // Constructor

        #region SqlBrowserDbObject Properties

        public string Name
        {
            get { return _sqlObject.Name; }
            set
            {
                if (value == _sqlObject.Name)
                    return;

                _sqlObject.Name = value;
                base.OnPropertyChanged("Name");
            }
        }

        public string Owner
        {
            get { return _sqlObject.Owner; }
            set
            {
                if (value == _sqlObject.Owner)
                    return;

                _sqlObject.Owner = value;
                base.OnPropertyChanged("Owner");
            }
        }

        public int Rows
        {
            get { return _sqlObject.Rows; }
            set
            {
                if (value == _sqlObject.Rows)
                    return;

                _sqlObject.Rows = value;
                base.OnPropertyChanged("Rows");
            }
        }

        /// <summary>
        /// The only state kept outside the model: selection in a list of table objects.
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (value == _isSelected)
                    return;

                _isSelected = value;
                base.OnPropertyChanged("IsSelected");
            }
        }

        #endregion // SqlBrowserDbObject Properties
    }
}
