/*
 * Wraps a DataTable as a workspace whose display name comes from the table name.
 */
using System.Data;

namespace DbControl.ViewModel
{
    public class TablePreviewViewModel : WorkspaceViewModel
    {
        private DataTable _dataTable;
        public DataTable dataTable
        {
            get { return _dataTable; }
            set
            {
                if (value == _dataTable)
                    return;

                _dataTable = value;
                OnPropertyChanged("dataTable");
            }
        }

        public TablePreviewViewModel(DataTable dt)
        {
            // assign database properties to the view
            dataTable = dt;
            DisplayName = dt.TableName;
        }

        public TablePreviewViewModel(DataTable dt, string DisplayName)
        {
            dataTable = dt;
            // The parameter shadows the inherited DisplayName, so this is needed to reach the
            // property; table MainData with "Db1" is titled "MainData (Db1)".
            this.DisplayName = dt.TableName + " (" + DisplayName + ")";
        }
    }
}
