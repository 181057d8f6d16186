/*
 * Wraps one DbObject model for binding. Most properties forward to the model and raise a change
 * notification only when the value actually differs. On construction it tests the connection
 * described by SqlConStringBuilder. Only if that test succeeds does it load the table metadata
 * list and then the schema data set into the model. Save adds the object to the shared
 * DbObjectRepository when the repository does not already hold it and the connection opens.
 * CheckDbConnection is the common gate for both paths and records its outcome in
 * IsValidConnection.
 */
using System;
using System.Windows.Input;
using System.Windows;
using System.Windows.Threading;
using System.Data;
using System.Data.SqlClient;

using Microsoft.Win32.TaskScheduler;
using OxyPlot;
using OxyPlot.Series;
using DbControl.Model;
using DbControl.DataAccess;

namespace DbControl.ViewModel
{
    /// <summary>
    /// View model for a database object.
    /// </summary>        
    public class DbObjectViewModel : WorkspaceViewModel
    {
        #region Declarations

        /// <summary>
        /// The model that every forwarding property reads and writes. It is replaced only through
        /// BaseDbObject.
        /// </summary>
        private DbObject _dbObject;
        /// <summary>
        /// Shared repository whose contents decide whether Save adds the object or only reports a
        /// duplicate.
        /// </summary>
        private readonly DbObjectRepository _dbObjectRepository;
        private RelayCommand _saveCommand;
        /// <summary>
        /// Selection state is kept on this view model, not in the model.
        /// </summary>
        private bool _isSelected;
        private bool _updateOrCreate;

        #endregion // Data

        #region Construction

        /// <summary>
        /// Constructor for view model initalisation.
        /// </summary>
        public DbObjectViewModel(DbObject dbObject, DbObjectRepository dbObjectRepository)
        {
            _dbObject = dbObject;
            _dbObjectRepository = dbObjectRepository;

            // Loading is skipped entirely when the connection fails, so Tables and TableList keep
            // whatever the model already held.
            if (CheckDbConnection())
            {
                // The metadata list is loaded first and the schema data set second; both read
                // through the same connection string builder.
                GetTableList();
                GetTables();
            }
        }
        #endregion // Constructor

        #region DbObject Properties

        public DbObject BaseDbObject
        {
            get { return _dbObject; }
            set
            {
                // Only BaseDbObject is announced. The forwarding properties such as Name start
                // reading the new model but raise no notification of their own here.
                _dbObject = value;
                OnPropertyChanged("BaseDbObject");
            }
        }

        public string Name
        {
            get { return _dbObject.Name; }
            set
            {
                // Strings compare by value, so assigning equal text raises nothing. The same guard
                // pattern repeats in the setters below.
                if (value == _dbObject.Name)
                    return;

                _dbObject.Name = value;
                OnPropertyChanged("Name");
            }
        }

        public bool IsValidConnection
        {
            get { return _dbObject.IsValidConnection; }
            set
            {
                if (value == _dbObject.IsValidConnection)
                    return;

                _dbObject.IsValidConnection = value;
                OnPropertyChanged("IsValidConnection");
            }
        }

        public string InitialCatalog
        {
            get { return _dbObject.InitialCatalog; }
            set
            {
                if (value == _dbObject.InitialCatalog)
                    return;

                _dbObject.InitialCatalog = value;
                OnPropertyChanged("InitialCatalog");
            }
        }

        public string DataSource
        {
            get { return _dbObject.DataSource; }
            set
            {
                if (value == _dbObject.DataSource)
                    return;

                _dbObject.DataSource = value;
                OnPropertyChanged("DataSource");
            }
        }

        public string User
        {
            get { return _dbObject.User; }
            set
            {
                if (value == _dbObject.User)
                    return;

                _dbObject.User = value;
                OnPropertyChanged("User");
            }
        }

        public string Password
        {
            get { return _dbObject.Password; }
            set
            {
                if (value == _dbObject.Password)
                    return;

                _dbObject.Password = value;
                OnPropertyChanged("Password");
            }
        }

        public bool IntegratedSecurity
        {
            get { return _dbObject.IntegratedSecurity; }
            set
            {
                if (value == _dbObject.IntegratedSecurity)
                    return;

                _dbObject.IntegratedSecurity = value;
                OnPropertyChanged("IntegratedSecurity");
            }
        }

        public string Line
        {
            get { return _dbObject.Line; }
            set
            {
                if (value == _dbObject.Line)
                    return;

                _dbObject.Line = value;
                OnPropertyChanged("Line");
            }
        }

        public QuavoriaDbType DatabaseType
        {
            get { return _dbObject.DatabaseType; }
            set
            {
                if (value == _dbObject.DatabaseType)
                    return;

                _dbObject.DatabaseType = value;
                OnPropertyChanged("DatabaseType");
            }
        }

        public SqlConnectionStringBuilder SqlConStringBuilder
        {
            get { return _dbObject.SqlConStringBuilder; }
            set
            {
                // SqlConnectionStringBuilder does not overload ==, so this guard compares
                // references. A new builder with identical settings still replaces the old one and
                // notifies.
                if (value == _dbObject.SqlConStringBuilder)
                    return;

                _dbObject.SqlConStringBuilder = value;
                OnPropertyChanged("SqlConStringBuilder");
            }
        }

        public DbTableObjectList TableList
        {
            get { return _dbObject.TableList; }
            set
            {
                if (value == _dbObject.TableList)
                    return;

                _dbObject.TableList = value;
                OnPropertyChanged("TableList");
            }
        }

        public SqlObjectList ProcedureList
        {
            get { return _dbObject.ProcedureList; }
            set
            {
                if (value == _dbObject.ProcedureList)
                    return;

                _dbObject.ProcedureList = value;
                OnPropertyChanged("ProcedureList");
            }
        }

        public SqlObjectList ViewList
        {
            get { return _dbObject.ViewList; }
            set
            {
                if (value == _dbObject.ViewList)
                    return;

                _dbObject.ViewList = value;
                OnPropertyChanged("ViewList");
            }
        }

        public DataSet Tables
        {
            get { return _dbObject.Tables; }
            set
            {
                // DataSet also compares by reference here, so every freshly loaded data set passes
                // the guard and notifies.
                if (value == _dbObject.Tables)
                    return;

                _dbObject.Tables = value;
                OnPropertyChanged("Tables");
            }
        }

        public DataSet Procedures
        {
            get { return _dbObject.Procedures; }
            set
            {
                if (value == _dbObject.Procedures)
                    return;

                _dbObject.Procedures = value;
                OnPropertyChanged("Procedures");
            }
        }

        public DataSet Views
        {
            get { return _dbObject.Views; }
            set
            {
                if (value == _dbObject.Views)
                    return;

                _dbObject.Views = value;
                OnPropertyChanged("Views");
            }
        }

        public DbPropertiesObject Properties
        {
            get { return _dbObject.Properties; }
            set
            {
                if (value == _dbObject.Properties)
                    return;

                _dbObject.Properties = value;
                OnPropertyChanged("Properties");
            }
        }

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

        public bool UpdateOrCreate
        {
            get { return _updateOrCreate; }
            set
            {
                if (value == _updateOrCreate) return;

                _updateOrCreate = value;
                OnPropertyChanged("UpdateOrCreate");
            }
        }

        #endregion // DbObject Properties

        #region Save Command

        /// <summary>
        /// Returns the command that saves the database object.
        /// </summary>
        public ICommand SaveCommand
        {
            get
            {
                // The command is created on first access and cached, so every binding shares one
                // instance.
                if (_saveCommand == null)
                {
                    _saveCommand = new RelayCommand(param => Save());
                }
                return _saveCommand;
            }
        }

        #endregion // Save Command

        #region Functionality

        public void Save()
        {            
            // IsNewDbObject asks the repository. An object already in it only gets an information
            // message and is never tested or re-added.
            if (IsNewDbObject)
            {
                    // On failure, CheckDbConnection has already queued its own message, so this
                    // error comes in addition to it. The same resource string is passed as both
                    // message arguments.
                    if (!CheckDbConnection())
                        UiMessage.Display(DbControl.Properties.Strings.DbObjectViewModel_Exception_DbConnection,
                            DbControl.Properties.Strings.DbObjectViewModel_Exception_DbConnection,
                            UiMessage.eType.Error);
                    else
                        _dbObjectRepository.AddDbObject(_dbObject);
                // Raised after the connection test in the new-object branch, whether or not the
                // object was actually added.
                OnPropertyChanged("DisplayName");
            }
            else
                UiMessage.Display("Database connection string with specified values already exists.",
                    "", UiMessage.eType.Info);
        }

        // get tables of database
        public void GetTables()
        {
            // SqlConnectionStringBuilder.ConnectionString is an empty string rather than null when
            // no keys are set, so this skips an empty builder. It does not test whether the
            // connection works.
            if (!string.IsNullOrEmpty(SqlConStringBuilder.ConnectionString))
            {
                // The whole data set is replaced through the Tables setter, which notifies because
                // a new DataSet is a different reference.
                Tables = SqlDbObjectsAccess.GetTablesDataSetWithSchema(SqlConStringBuilder);
            }
        }

        // get list of tables with attached meta data
        public void GetTableList()
        {
            if (!string.IsNullOrEmpty(SqlConStringBuilder.ConnectionString))
            {
                // Same emptiness check as GetTables; the result replaces the model's list through
                // the TableList setter.
                TableList = SqlDbObjectsAccess.GetDbTableObjectList(SqlConStringBuilder);
            }
        }

        // check connection and continue if it is valid
        public bool CheckDbConnection()
        {
            // Opening the connection is the test: success sets IsValidConnection to true, and any
            // exception from Open sets it to false.
            var conn = new SqlConnection(SqlConStringBuilder.ConnectionString);
            try
            {
                conn.Open();
                IsValidConnection = true;
                // After this close the finally block finds the state no longer Open and does
                // nothing. It closes only a connection still open when an exception occurs.
                conn.Close();
                return true;
            }
            catch (Exception ex)
            {
                // The text is the object's name followed by two resource strings; the exception
                // text goes as the second argument.
                string msg = _dbObject.Name + LangResource.LangResource.DbMsgDbLoadError + LangResource.LangResource.AppMsgDetails;
                // The message is queued on the application's UI dispatcher with BeginInvoke, so
                // this method returns without waiting for the display. Send is the highest
                // dispatcher priority, so it runs ahead of other queued work.
                Application.Current.Dispatcher.BeginInvoke(DispatcherPriority.Send, new System.Action(() => UiMessage.Display(msg, ex.Message, UiMessage.eType.Info)));
                IsValidConnection = false;
                return false;
            }
            finally
            {
                // it will close connection, no matter 
                // what
                if (conn.State == ConnectionState.Open)
                    conn.Close();
            }
        }

        #endregion // Functionality

        #region Private helpers

        private bool IsNewDbObject
        {
            // "New" means only that the repository's ContainsDbObject returns false; the
            // comparison rule lives in the repository.
            get { return !_dbObjectRepository.ContainsDbObject(_dbObject); }
        }

        #endregion // Private Helpers
    }
}
