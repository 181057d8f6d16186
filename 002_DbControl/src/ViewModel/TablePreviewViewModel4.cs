/*
 * Shows a DataTable as a workspace tab with on-demand refresh. The four-argument constructor
 * stores SQL connection settings and a database name, and titles the tab with a localized resource
 * text followed by the name in parentheses. UpdateLanguage recomposes that title after a language
 * switch. UpdateCommand runs Update, which fetches the current table again by name through
 * SqlDbObjectsAccess.GetDataTable and swaps it in, so bound views are notified.
 */
using System.Data;
using System.Data.SqlClient;
using System.Windows.Input;
using DbControl.LangResource;
using DbControl.Model;

namespace DbControl.ViewModel
{
    public class TablePreviewViewModel4 : WorkspaceViewModel
    {
        /// <summary>
        /// Created on the first read of UpdateCommand and kept, so every binding receives the same
        /// command object.
        /// </summary>
        private RelayCommand updateCommand;

        #region Fields

        private DataTable _dataTable;
        /// <summary>
        /// Assigned only in the four-argument constructor. After the table-only constructor it is
        /// null, and Update has no connection settings to pass.
        /// </summary>
        private SqlConnectionStringBuilder _stringBuilder;
        private string _database;

        public DataTable dataTable
        {
            get { return _dataTable; }
            set
            {
                // Identity check only. A newly fetched table raises the change even with identical
                // data; the same instance assigned twice stays silent.
                if (value == _dataTable)
                    return;

                _dataTable = value;
                base.OnPropertyChanged("dataTable");
            }
        }

        /// <summary>
        /// Overridden so each title assignment raises a DisplayName change here, allowing
        /// UpdateLanguage to refresh the tab header.
        /// </summary>
        public override string DisplayName
        {
            get { return base.DisplayName; }
            protected set
            {
                base.DisplayName = value;
                base.OnPropertyChanged("DisplayName");
            }
        }

        public string Database
        {
            get { return _database; }
            set
            {
                if (value == _database)
                    return;

                _database = value;
                base.OnPropertyChanged("Database");
            }
        }

        #endregion

        #region Constructors

        /// <summary>
        /// Metoda konstruktora
        /// </summary>
        /// <param name="dt"></param>
        public TablePreviewViewModel4(DataTable dt)
        {
            dataTable = dt;
            // dt must not be null, since its TableName becomes the title. Database is left null,
            // which keeps UpdateLanguage from replacing this title.
            DisplayName = dt.TableName;
        }

        /// <summary>
        /// Metoda konstruktora
        /// </summary>
        /// <param name="stringBuilder"></param>
        /// <param name="dt"></param>
        /// <param name="displayName"></param>
        /// <param name="database"></param>
        public TablePreviewViewModel4(SqlConnectionStringBuilder stringBuilder, DataTable dt, string displayName, string database)
        {
            _stringBuilder = stringBuilder;
            dataTable = dt;
            Database = database;
            // Unlike the other previews, the database name is wrapped in parentheses after a
            // space. Resource text T and database Prod give T (Prod).
            DisplayName = LangResource.LangResource.ShrinkDbMsgCopyPreview + " (" + Database + ")";
        }

        #endregion // Constructors

        #region Update command

        public ICommand UpdateCommand
        {
            get
            {
                if (updateCommand == null)
                {
                    updateCommand = new RelayCommand(param => Update());
                }
                return updateCommand;
            }
        }

        #endregion

        #region Methods

        public override void UpdateLanguage()
        {
            // Rebuilt from the current resource text so the title follows a language switch; a
            // title that is the table name (no database given) stays.
            if (Database != null)
                DisplayName = LangResource.LangResource.ShrinkDbMsgCopyPreview + " (" + Database + ")";
        }

        void Update()
        {
            // Reloads by the current table's name with the fixed argument "Id" and stores the
            // result, raising dataTable when a new instance comes back. This relies on a non-null
            // current table and connection settings from the four-argument constructor.
            dataTable = SqlDbObjectsAccess.GetDataTable(_stringBuilder, dataTable.TableName, "Id");
        }

        #endregion //Methods
    }
}
