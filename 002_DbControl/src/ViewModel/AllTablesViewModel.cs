/*
 * Lets the user pick one of the loaded databases, lists its tables as checkable items and previews
 * the first rows of one chosen table in a new workspace. Choosing a database rebuilds Tables and
 * subscribes to each table item's changes, and checking a table records its name in
 * SelectedTableName and loads its columns. Preview then reads TopN rows of that named table and
 * opens them as a TablePreviewViewModel in the shared workspaces collection.
 */
#region

using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;

using DbControl.Model;
using System.Diagnostics;
using System.Linq;
using System.Windows.Input;

using System.Windows.Data;

#endregion

namespace DbControl.ViewModel
{
    public class AllTablesViewModel : WorkspaceViewModel
    {
        #region Private Members

        private readonly ObservableCollection<WorkspaceViewModel> _workspaces;
       
        #endregion

        #region Fields
        private ObservableCollection<DataColumn> columns;
        public ObservableCollection<DataColumn> Columns
        {
            get
            {
                return columns;
            }
            set
            {
                columns = value;
                OnPropertyChanged("Columns");
            }
        }

        private int topN;
        /// <summary>
        /// Row count used by Preview; zero shows a hint instead of a preview, and no other value is
        /// rejected here.
        /// </summary>
        public int TopN
        {
            get
            {
                return topN;
            }
            set
            {
                topN = value;
                OnPropertyChanged("TopN");
            }
        }

        private string selectedTableName;
        public string SelectedTableName
        {
            get
            {
                return selectedTableName;
            }
            set
            {
                selectedTableName = value;
                OnPropertyChanged("SelectedTableName");
            }
        }

        #endregion

        #region Databases

        private RelayCommand _previewCommand;
        private RelayCommand _updateCommand;

        private ObservableCollection<DbObjectViewModel> _databases;
        public ObservableCollection<DbObjectViewModel> Databases
        {
            get
            {
                return _databases;
            }
            set
            {
                {
                    _databases = value;
                    OnPropertyChanged("Databases");
                }
            }
        }

        /// <summary>
        /// Gets/sets the selected database
        /// </summary>
        private DbObjectViewModel selectedDatabase;
        /// <summary>
        /// Every assignment rebuilds Tables right away, so a selection change in the view runs
        /// GetTableList on the new database.
        /// </summary>
        public DbObjectViewModel SelectedDatabase
        {
            get { return selectedDatabase; }
            set
            {
                selectedDatabase = value;
                OnPropertyChanged("SelectedDatabase");
                UpdateTables();
            }
        }
        #endregion

        #region Tables

        /// <summary>
        /// Returns avaiable database tables
        /// </summary>
        private ObservableCollection<DbTableObjectViewModel> tables;
        public ObservableCollection<DbTableObjectViewModel> Tables
        {
            get { return tables; }
            set
            {
                tables = value;
                OnPropertyChanged("Tables");
            }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// Shows the tables of the given databases
        /// </summary>
        /// <param name="databases"></param>
        /// <param name="workspaces"></param>
        public AllTablesViewModel(ObservableCollection<DbObjectViewModel> databases, ObservableCollection<WorkspaceViewModel> workspaces)
        {
            base.DisplayName = "Database Tables";
            _workspaces = workspaces;
            // Databases holds the caller's collection itself, so it follows later changes made to
            // that collection.
            Databases = databases;
        }

        #endregion

        #region Commands
        public ICommand UpdateCommand
        {
            get
            {
                if (_updateCommand == null)
                {
                    _updateCommand = new RelayCommand(param => this.UpdateTables());
                }

                return _updateCommand;
            }
        }

        public ICommand PreviewCommand
        {
            get
            {
                if (_previewCommand == null)
                {
                    _previewCommand = new RelayCommand(param => this.Preview());
                }

                return _previewCommand;
            }
        }

        #endregion

        #region Public Methods

        public void Preview()
        {
            if (Tables != null)
            {
                // Nothing happens before a database has been chosen, since Tables stays null until
                // UpdateTables first runs.
                if (!Tables.Any(item => item.IsSelected))
                    UiMessage.Display(LangResource.LangResource.DbTablesMsgRows, "", UiMessage.eType.Info);
                else if (TopN != 0)
                {
                    // Only the table named in SelectedTableName is previewed, even when several
                    // are checked; Single throws if no item, or more than one, has that name.
                    DbTableObjectViewModel table = Tables.Where(item => item.Name == SelectedTableName).Single();
                    var selectedTable = new DataTable();
                    // The rows are fetched with the selected database's connection builder and its
                    // Tables set, limited to TopN.
                    selectedTable = SqlDbObjectsAccess.GetDataSetTableWithTopN(SelectedDatabase.SqlConStringBuilder, SelectedDatabase.Tables, table.Name, TopN);
                    TablePreviewViewModel tableAllResult = new TablePreviewViewModel(selectedTable, SelectedDatabase.Name);
                    _workspaces.Add(tableAllResult);
                    SetActiveWorkspace(tableAllResult);
                }
                else
                    UiMessage.Display(LangResource.LangResource.DbTablesMsgTable, "", UiMessage.eType.Info);
            }
        }
        #endregion
        #region Helper Methods
        /// <summary>
        /// With no database selected nothing changes and Tables keeps its content. Otherwise
        /// GetTableList runs first so TableList holds the current table objects, each one is
        /// wrapped and subscribed, and the whole collection is replaced so bindings refresh once.
        /// </summary>
        private void UpdateTables()
        {
            if (SelectedDatabase != null)
            {
                SelectedDatabase.GetTableList();
                List<DbTableObjectViewModel> objVMList = SelectedDatabase.TableList.Objects.Select(obj => new DbTableObjectViewModel(obj)).ToList();
                foreach (var table in objVMList)
                    table.PropertyChanged += OnSqlObjectViewModelPropertyChanged;
                Tables = new ObservableCollection<DbTableObjectViewModel>(objVMList);
            }
        }

        private void SetActiveWorkspace(WorkspaceViewModel workspace)
        {
            Debug.Assert(_workspaces.Contains(workspace));
            var collectionView = CollectionViewSource.GetDefaultView(_workspaces);
            if (collectionView != null)
                collectionView.MoveCurrentTo(workspace);
        }

        /// <summary>
        /// Update properties whnen table is choosen
        /// </summary>
        void OnSqlObjectViewModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender is taken to be a DbTableObjectViewModel, and the IsSelected name is
            // verified on every change, not only when IsSelected changes.
            string IsSelected = "IsSelected";
            (sender as DbTableObjectViewModel).VerifyPropertyName(IsSelected);

            if (e.PropertyName == IsSelected)
            {
                // Unchecking the table named in SelectedTableName hands the name to a table still
                // selected, or clears it; Columns stay as they were.
                if ((sender as DbTableObjectViewModel).IsSelected)
                {
                    // Columns are looked up in the selected database's Tables by the item's name.
                    // Example: checking A then B leaves the name B, and unchecking B picks the
                    // last still-checked item in Tables order, A.
                    this.SelectedTableName = (sender as DbTableObjectViewModel).Name;
                    Columns = SqlDbObjectsAccess.GetColumnCollectionFromTable(this.SelectedDatabase.Tables.Tables[(sender as DbTableObjectViewModel).Name]);
                }
                else if ((sender as DbTableObjectViewModel).Name == this.SelectedTableName)
                    this.SelectedTableName = Tables.Where(item => item.IsSelected).Select(item => item.Name).LastOrDefault();
            }
        }
        #endregion
    }
}
