/*
 * Lets the user view and edit the deletion parameters stored in the first row of a selected
 * database's DeleteParameters table, write them back, and run time-limit stored procedures on a
 * background worker. Choosing a database in SelectedDatabase builds the connection, loads the row
 * into dsObject plus a snapshot in dsObjectOriginal, and sets the radio-button flags from the
 * loaded cases. The editable properties write straight through to dsObject. Turning on main or
 * protocol deletion first asks for the deletion password in a login dialog. Save compares dsObject
 * with the snapshot, checks the time limits, updates the table, reports the differences and then
 * renews the limits. Preview passes the unsaved values to a stored procedure and opens the result
 * in a new tab.
 */
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Windows;
using System.Windows.Data;
using System.Windows.Input;

using DbControl.Model;

namespace DbControl.ViewModel {
    /// <summary>
    /// IDataErrorInfo is implemented only by forwarding to dsObject, so WPF validation of the bound
    /// fields uses the rules of DeleteSettingsObject.
    /// </summary>
    public class DeleteSettingsObjectViewModel : WorkspaceViewModel, IDataErrorInfo {

        #region Private Members

        /// <summary>
        /// The DeleteParameters table as loaded for the selected database; only row 0 is read into
        /// dsObject, and SaveChangesToDatabase edits that row and sends it back.
        /// </summary>
        private DataTable tblParameters;
        /// <summary>
        /// Connection for the selected database, shared by the adapter in SaveChangesToDatabase and
        /// by both stored-procedure runs on the worker thread.
        /// </summary>
        private SqlConnection con;
        /// <summary>
        /// Either "InitTimeLimits" or "PreviewTimeLimits"; set just before the worker starts and
        /// read again in bgw_RunWorkerCompleted to pick the outcome message, so it must not change
        /// while a run is in progress.
        /// </summary>
        private String bgwOperation;
        /// <summary>
        /// Results of CheckChanges, read by Save straight after it: whether anything differs from
        /// the snapshot, and whether UnitsToDelete is the only difference.
        /// </summary>
        private Boolean isChanged;
        private Boolean isDelChangedOnly;

        // DS Parameters
        private DeleteSettingsObject _dsObject;
        /// <summary>
        /// Snapshot taken at load and after each successful save; CheckChanges and PrintChanges
        /// compare dsObject against it field by field.
        /// </summary>
        private DeleteSettingsObject dsObjectOriginal;

        // Views & Models
        private readonly ObservableCollection<WorkspaceViewModel> _workspaces;
        private readonly FactoryModel _factoryModel;

        // DB
        private readonly AllDbObjectsViewModel _allDbObjectsVM;
        /// <summary>
        /// Starts with an empty connection string, which keeps CanSave false until a database is
        /// selected and this is replaced by that database's builder.
        /// </summary>
        private SqlConnectionStringBuilder SqlConBuilder;

        // Commands
        private RelayCommand _saveCommand;
        private RelayCommand _previewCommand;
        private RelayCommand _renewCommand;
        private RelayCommand _viewLogCommand;
        private RelayCommand _viewLimitsCommand;

        // Object Models
        private DbObjectViewModel selectedDatabase;
        /// <summary>
        /// Saved setting templates from App.Settings; choosing one in SelectedSettings copies its
        /// values into the current parameters.
        /// </summary>
        private ObservableCollection<DeleteSettingsItem> settingsList;
        private DeleteSettingsItem selectedSettings;

        // Radio Buttons
        private Boolean boolMain;
        /// <summary>
        /// Backing fields for the radio buttons. FillProperties writes them directly to avoid the
        /// login dialog and the cross-clearing in the public setters, and the BoolCase setters keep
        /// at most one of the four case flags true.
        /// </summary>
        private Boolean boolProt;
        private Boolean boolCase1;
        private Boolean boolCase2;
        private Boolean boolCase3;
        private Boolean boolCase4;

        // Booleans
        private Boolean isBusy;
        /// <summary>
        /// Enables the whole editor; false while the worker runs, or when the selected database has
        /// no DeleteParameters table.
        /// </summary>
        private Boolean isEnabled;

        #endregion

        #region DeleteSettings Object

        /// <summary>
        /// Replacing the object raises only "dsObject", so callers such as LoadSettingsObject raise
        /// the names of the wrapper properties themselves so that bound fields refresh.
        /// </summary>
        public DeleteSettingsObject dsObject {
            get {
                return _dsObject;
            } set {
                _dsObject = value;
                OnPropertyChanged("dsObject");
            }
        }

        #endregion

        #region Public Members

        /// <summary>
        /// Raises its own change notification so the tab header follows UpdateLanguage.
        /// </summary>
        public override String DisplayName {
            get { return base.DisplayName; }
            protected set {
                base.DisplayName = value;
                OnPropertyChanged("DisplayName");
            }
        }

        #endregion

        #region Constructors

        public DeleteSettingsObjectViewModel(AllDbObjectsViewModel allDbObjectsVM, FactoryModel factoryModel, ObservableCollection<WorkspaceViewModel> workspaces) {
            DisplayName = LangResource.LangResource.DelSetTab;
            _workspaces = workspaces;
            _allDbObjectsVM = allDbObjectsVM;
            _factoryModel = factoryModel;

            // Hands the deletion password from the app settings to LoginObject; its pw is what the
            // login dialogs in BoolMain and BoolProt receive.
            LoginObject.SetStaticPW(App.Settings.DeletionPassword);
            SettingsList = App.Settings.DeleteSettingsItems;

            // Declaration
            SqlConBuilder = new SqlConnectionStringBuilder();

            // An empty parameter object, so the bound wrapper properties and validation have
            // something to read before any database is chosen.
            dsObject = new DeleteSettingsObject();

            // BackgroundWorker
            bgw.DoWork += new DoWorkEventHandler(bgw_DoWork);
            // DoWork and RunWorkerCompleted both branch on bgwOperation, so this one worker serves
            // both renew and preview runs.
            bgw.RunWorkerCompleted += new RunWorkerCompletedEventHandler(bgw_RunWorkerCompleted);
            bgw.WorkerSupportsCancellation = true;
        }

        #endregion

        #region DataBaseBinding

        /// <summary>
        /// Passes through the shared list owned by AllDbObjectsViewModel rather than keeping a
        /// copy.
        /// </summary>
        public ObservableCollection<DbObjectViewModel> Databases {
            get {
                return _allDbObjectsVM.AllDbObjects;
            }
        }

        public DbObjectViewModel SelectedDatabase {
            get { return selectedDatabase; }
            set {
                // Reselecting the same database is ignored, so the table check and reload run only
                // on a real change. A null selection clears the choice but leaves con, the loaded
                // row and IsEnabled as they were.
                if (value == selectedDatabase)
                    return;
                selectedDatabase = value;

                if (value != null) {
                    // Initialize SqlConnection
                    SqlConBuilder = value.SqlConStringBuilder;
                    // A new connection per selection; the worker procedures and
                    // SaveChangesToDatabase all use whichever connection is current.
                    con = new SqlConnection(SqlConBuilder.ConnectionString);

                    if (SqlDbObjectsAccess.DatabaseTableExists(SqlConBuilder, "DeleteParameters")) {

                        // Set before LoadSettingsObject, which copies the current TypeAndBench
                        // into both the new dsObject and the snapshot. Set after it, the two would
                        // differ and CheckChanges would report a change the user never made.
                        if (SqlDbObjectsAccess.CleanupDbTypeAndBench(SqlConBuilder.ConnectionString)) TypeAndBench = true;
                        else TypeAndBench = false;

                        // Load Settings
                        LoadSettingsObject();
                        // Loading must come first, because FillProperties derives the radio flags
                        // from the loaded CaseMain and CaseProtocol.
                        FillProperties();

                        // Enable Workspace
                        IsEnabled = true;

                    } else {
                        // Disable Workspace
                        IsEnabled = false;

                        // Without the table there is nothing to edit; the workspace stays disabled
                        // and dsObject keeps whatever it held before.
                        String msg = LangResource.LangResource.SqlMsgParamTableError;
                        UiMessage.Display(msg, msg, UiMessage.eType.Info);
                    }
                }

                OnPropertyChanged("SelectedDatabase");
            }
        }

        #endregion

        #region BackgroundWorker

        /// <summary>
        /// One worker for the life of this view model; BackgroundWorker throws
        /// InvalidOperationException if RunWorkerAsync is called again while it is busy.
        /// </summary>
        BackgroundWorker bgw = new BackgroundWorker();
        /// <summary>
        /// Starts true so the database combo box is usable before any background run.
        /// </summary>
        private Boolean isComboBoxEnabled = true;

        #endregion

        #region DeleteSettingsObject Binding

        /// <summary>
        /// The properties from here to TypeAndBench read and write dsObject directly and notify
        /// only on a real change; assigning an equal value does nothing.
        /// </summary>
        public Int32 Id {
            get {
                return _dsObject.Id;
            }
            set {
                if (value == _dsObject.Id)
                    return;
                _dsObject.Id = value;
                OnPropertyChanged("Id");
            }
        }

        public Int32 UnitsToDelete {
            get {
                return _dsObject.UnitsToDelete;
            }
            set {
                if (value == _dsObject.UnitsToDelete)
                    return;
                _dsObject.UnitsToDelete = value;
                OnPropertyChanged("UnitsToDelete");
            }
        }

        public Int32 CaseProtocol {
            get {
                return _dsObject.CaseProtocol;
            }
            set {
                if (value == _dsObject.CaseProtocol)
                    return;
                _dsObject.CaseProtocol = value;
                OnPropertyChanged("CaseProtocol");
            }
        }

        public Int32 TimeLimitProtocol {
            get {
                return _dsObject.TimeLimitProtocol;
            }
            set {
                if (value == _dsObject.TimeLimitProtocol)
                    return;
                _dsObject.TimeLimitProtocol = value;
                OnPropertyChanged("TimeLimitProtocol");
            }
        }

        public Int32 UnitsToKeep {
            get {
                return _dsObject.UnitsToKeep;
            }
            set {
                if (value == _dsObject.UnitsToKeep)
                    return;
                _dsObject.UnitsToKeep = value;
                OnPropertyChanged("UnitsToKeep");
            }
        }

        public Int32 CaseMain {
            get {
                return _dsObject.CaseMain;
            }
            set {
                if (value == _dsObject.CaseMain)
                    return;
                _dsObject.CaseMain = value;
                OnPropertyChanged("CaseMain");
            }
        }

        public Int32 TimeLimitMain {
            get {
                return _dsObject.TimeLimitMain;
            }
            set {
                if (value == _dsObject.TimeLimitMain)
                    return;
                _dsObject.TimeLimitMain = value;
                OnPropertyChanged("TimeLimitMain");
            }
        }

        public Byte RenewLimits {
            get {
                return _dsObject.RenewLimits;
            }
            set {
                if (value == _dsObject.RenewLimits)
                    return;
                _dsObject.RenewLimits = value;
                OnPropertyChanged("RenewLimits");
            }
        }

        /// <summary>
        /// Set from CleanupDbTypeAndBench when a database is selected, and used to choose between
        /// the plain and the _TypeAndBench stored procedures.
        /// </summary>
        public Boolean TypeAndBench {
            get {
                return _dsObject.TypeAndBench;
            }
            set {
                if (value == _dsObject.TypeAndBench)
                    return;
                _dsObject.TypeAndBench = value;
                OnPropertyChanged("TypeAndBench");
            }
        }

        #endregion

        #region Settings ObjectBinding

        public ObservableCollection<DeleteSettingsItem> SettingsList {

            get { return settingsList; }
            set {
                settingsList = value;
                OnPropertyChanged("SettingsList");
            }
        }

        public DeleteSettingsItem SelectedSettings {
            get { return selectedSettings; }
            set {
                if (value == selectedSettings)
                    return;
                // Applying a template: the main and protocol flags go through their public
                // setters, so switching either one on asks for the password, and a failed login
                // leaves that flag off.
                selectedSettings = value;

                if (value != null) {
                    // Filling object properties
                    BoolMain = value.DeleteMain;
                    BoolProt = value.DeleteProtocol;

                    // BoolProt already selected case 2 when the login succeeded. This switch then
                    // picks the template's case and clears the others; after a failed login it is
                    // skipped. A CaseProtocol outside 1 to 4 leaves that default in place.
                    if (BoolProt) {
                        switch (value.CaseProtocol) {
                            case 1:
                                BoolCase1 = true; CaseProtocol = 1; break;
                            case 2:
                                BoolCase2 = true; CaseProtocol = 2; break;
                            case 3:
                                BoolCase3 = true; CaseProtocol = 3; break;
                            case 4:
                                BoolCase4 = true; CaseProtocol = 4; break;
                        }
                    }
                    // A zero in the template means "keep the current value", so a template can
                    // change only some limits. Example: TimeLimitMain 0 and UnitsToKeep 5 keep the
                    // present main limit and set UnitsToKeep to 5.
                    if (value.TimeLimitMain != 0) TimeLimitMain = value.TimeLimitMain;
                    if (value.TimeLimitProtocol != 0) TimeLimitProtocol = value.TimeLimitProtocol;
                    if (value.UnitsToKeep != 0) UnitsToKeep = value.UnitsToKeep;
                    if (value.UnitsToDelete != 0) UnitsToDelete = value.UnitsToDelete;

                    // Shown after every non-null template choice, whether or not the logins
                    // succeeded; nothing reaches the database until Save.
                    UiMessage.Display(LangResource.LangResource.DelSetMsgSave, "", UiMessage.eType.Info);

                }

                OnPropertyChanged("SelectedSettings");
            }
        }

        #endregion

        #region RadioButtonBinding

        public Boolean BoolMain {
            get { return boolMain; }
            set {
                if (value == boolMain)
                    return;

                // Switching on needs the deletion password. The dialog is modal, and only a
                // successful login stores the flag and sets CaseMain to 1; a failed login changes
                // nothing and raises no notification.
                if (value == true) {

                    LoginWindow dialog = new LoginWindow(LangResource.LangResource.DelSetMainConfirm, LoginObject.pw);
                    dialog.ShowDialog();

                    if (dialog.boolLogin.Equals(true)) {
                        boolMain = value;
                        OnPropertyChanged("BoolMain");

                        // Set Binding
                        CaseMain = 1;
                    }

                } else if (value == false) {
                    // Switching off needs no login and sets CaseMain to 0.
                    boolMain = value;
                    OnPropertyChanged("BoolMain");

                    // Set Binding
                    CaseMain = 0;
                }
            }
        }

        public Boolean BoolProt {
            get { return boolProt; }
            set {
                if (value == boolProt)
                    return;

                if (value == true) {

                    LoginWindow dialog = new LoginWindow(LangResource.LangResource.DelSetProtConfirm, LoginObject.pw);
                    dialog.ShowDialog();

                    // After a successful login, case 2 becomes the default protocol case:
                    // BoolCase2 sets CaseProtocol to 2 and clears the other cases.
                    if (dialog.boolLogin.Equals(true)) {
                        boolProt = value;
                        OnPropertyChanged("BoolProt");

                        // Set Binding
                        BoolCase2 = true;
                    }

                } else if (value == false) {
                    // Turning protocol deletion off needs no login; CaseProtocol becomes 0 and
                    // every case flag is cleared. The BoolCase setters change CaseProtocol only
                    // when set to true, so clearing them afterwards keeps the 0.
                    boolProt = value;
                    OnPropertyChanged("BoolProt");

                    // Set Binding
                    CaseProtocol = 0;

                    // Set Binding
                    BoolCase1 = false;
                    BoolCase2 = false;
                    BoolCase3 = false;
                    BoolCase4 = false;

                }
            }
        }

        /// <summary>
        /// The four case setters act as a radio group: setting one true sets CaseProtocol to its
        /// number and clears the other three, while setting one false only clears itself. The
        /// nested false assignments stop there, so the setters do not recurse.
        /// </summary>
        public Boolean BoolCase1 {
            get { return boolCase1; }
            set {
                if (value == boolCase1)
                    return;
                boolCase1 = value;
                OnPropertyChanged("BoolCase1");
                if (value == true) {

                    // Set Binding
                    CaseProtocol = 1;

                    // Set Binding
                    BoolCase2 = false;
                    BoolCase3 = false;
                    BoolCase4 = false;
                }
            }
        }

        public Boolean BoolCase2 {
            get { return boolCase2; }
            set {
                if (value == boolCase2)
                    return;
                boolCase2 = value;
                OnPropertyChanged("BoolCase2");
                if (value == true) {

                    // Set Binding
                    CaseProtocol = 2;

                    // Set Binding
                    BoolCase1 = false;
                    BoolCase3 = false;
                    BoolCase4 = false;
                }
            }
        }

        public Boolean BoolCase3 {
            get { return boolCase3; }
            set {
                if (value == boolCase3)
                    return;
                boolCase3 = value;
                OnPropertyChanged("BoolCase3");
                if (value == true) {

                    // Set Binding
                    CaseProtocol = 3;

                    // Set Binding
                    BoolCase1 = false;
                    BoolCase2 = false;
                    BoolCase4 = false;

                }
            }
        }

        public Boolean BoolCase4 {
            get { return boolCase4; }
            set {
                if (value == boolCase4)
                    return;
                boolCase4 = value;
                OnPropertyChanged("BoolCase4");
                if (value == true) {

                    // Set Binding
                    CaseProtocol = 4;

                    // Set Binding
                    BoolCase1 = false;
                    BoolCase2 = false;
                    BoolCase3 = false;
                }
            }
        }

        #endregion

        #region Other Bindings

        public Boolean IsBusy {
            get { return isBusy; }
            set {
                if (value == isBusy)
                    return;
                isBusy = value;
                OnPropertyChanged("IsBusy");
            }
        }

        public Boolean IsEnabled {
            get { return isEnabled; }
            set {
                if (value == isEnabled)
                    return;
                isEnabled = value;
                OnPropertyChanged("IsEnabled");
            }
        }

        public Boolean IsComboBoxEnabled {
            get { return isComboBoxEnabled; }
            set {
                if (value == isComboBoxEnabled)
                    return;
                isComboBoxEnabled = value;
                OnPropertyChanged("IsComboBoxEnabled");
            }
        }

        #endregion

        #region Commands

        public ICommand SaveCommand {
            get {
                if (_saveCommand == null) {
                    // Created once on first access. CanSave is the CanExecute check and is re-run
                    // whenever the command manager requeries, which the IDataErrorInfo indexer
                    // requests.
                    _saveCommand = new RelayCommand(param => this.Save(), param => this.CanSave());
                }
                return _saveCommand;
            }
        }

        public ICommand PreviewCommand {
            get {
                if (_previewCommand == null) {
                    // Preview, renew and the two view commands have no CanExecute check of their
                    // own.
                    _previewCommand = new RelayCommand(param => this.PreviewTimeLimitsOfTypes());
                }
                return _previewCommand;
            }
        }

        public ICommand RenewCommand {
            get {
                if (_renewCommand == null) {
                    _renewCommand = new RelayCommand(param => this.RenewTimeLimitsOfTypes());
                }
                return _renewCommand;
            }
        }

        public ICommand ViewLogCommand {
            get {
                if (_viewLogCommand == null) {
                    _viewLogCommand = new RelayCommand(param => this.ViewLog());
                }
                return _viewLogCommand;
            }
        }

        public ICommand ViewLimitsCommand {
            get {
                if (_viewLimitsCommand == null) {
                    _viewLimitsCommand = new RelayCommand(param => this.ViewLimits());
                }
                return _viewLimitsCommand;
            }
        }

        #endregion

        #region Commands: Actions

        public void Save() {

            // Steps run in order: detect differences, reject protocol limits longer than main
            // limits, write the row, report what changed, reset the snapshot, then renew. A
            // failure in any of the first three stops the rest and leaves the snapshot unchanged,
            // so the next Save sees the same differences.
            CheckChanges();

            if (isChanged) {
                if (CheckTimeLimits()) {
                    if (SaveChangesToDatabase()) {
                        // Must run before the snapshot is replaced below; after that there would
                        // be no differences left to print.
                        PrintChanges();

                        // Save new original DSO
                        dsObjectOriginal =
                            new DeleteSettingsObject(Id, UnitsToDelete, CaseProtocol, TimeLimitProtocol, UnitsToKeep, CaseMain, TimeLimitMain, RenewLimits, TypeAndBench);

                        // Renewal is skipped when UnitsToDelete is the only changed value.
                        // Example: UnitsToDelete 100 to 200 alone saves without renewal, while
                        // UnitsToDelete together with TimeLimitMain 12 to 6 saves and then renews.
                        if (!isDelChangedOnly)
                            RenewTimeLimitsOfTypes();
                    }
                }
            } else UiMessage.Display(LangResource.LangResource.DelSetMsgChanges, "", UiMessage.eType.Info);
        }

        public void ViewLog() {

            // Opens the DeleteLog table of the selected database in a new tab, titled with its
            // catalog name, and makes that tab the active one.
            DataTable logTable = SqlDbObjectsAccess.GetDataTable(SqlConBuilder, "DeleteLog", "Id");

            TablePreviewViewModel1 tableVM = new TablePreviewViewModel1(SqlConBuilder, logTable, LangResource.LangResource.DelSetMsgLog, " (" + SelectedDatabase.InitialCatalog + ")");

            _workspaces.Add(tableVM);
            SetActiveWorkspace(tableVM);

        }

        public void ViewLimits() {

            // Same as ViewLog, but for the TimeLimitsOfTypes table with its own preview view
            // model.
            DataTable limitTable = SqlDbObjectsAccess.GetDataTable(SqlConBuilder, "TimeLimitsOfTypes", "Id");

            TablePreviewViewModel2 tableVM = new TablePreviewViewModel2(SqlConBuilder, limitTable, LangResource.LangResource.DelSetMsgSum, " (" + SelectedDatabase.InitialCatalog + ")");

            _workspaces.Add(tableVM);
            SetActiveWorkspace(tableVM);

        }

        public void RenewTimeLimitsOfTypes() {
            // The operation name must be set before RunWorkerAsync, because bgw_DoWork reads it on
            // the worker thread to choose what to run.
            this.bgwOperation = "InitTimeLimits";
            bgw.RunWorkerAsync();
        }

        public void PreviewTimeLimitsOfTypes() {
            // The preview uses the values currently held in dsObject, whether saved or not.
            this.bgwOperation = "PreviewTimeLimits";
            bgw.RunWorkerAsync();
        }

        #endregion

        #region Language Support

        public override void UpdateLanguage() {
            // Refreshes the tab title when the language changes.
            DisplayName = LangResource.LangResource.DelSetTab;
        }

        #endregion

        #region Private Helpers

        protected delegate void SetStatCallback();

        private void SetActiveWorkspace(WorkspaceViewModel workspace) {
            // Makes the given tab current through the default collection view of the shared
            // workspace list; the tab must already be in that list.
            Debug.Assert(_workspaces.Contains(workspace));
            ICollectionView collectionView = CollectionViewSource.GetDefaultView(_workspaces);
            if (collectionView != null)
                collectionView.MoveCurrentTo(workspace);
        }

        private Boolean CheckTimeLimits() {
            // Blocks the save only when both deletions are on and the protocol limit exceeds the
            // main limit. Example: main 12 with protocol 24 fails; main 24 with protocol 12
            // passes, as does any pair when either deletion is off.
            if (BoolMain.Equals(true) & BoolProt.Equals(true) & TimeLimitProtocol > TimeLimitMain) {
                String msg = LangResource.LangResource.DelSetMsgCheckTimeLimits;
                UiMessage.Display(msg, msg, UiMessage.eType.Warning);
                return false;
            } else return true;
        }

        private void LoadSettingsObject() {

            // Load Data
            tblParameters = SqlDbObjectsAccess.GetDataSetTable(SqlConBuilder, SelectedDatabase.Tables, "DeleteParameters");

            // Fill Settings Object
            if (tblParameters.Rows.Count != 0) {
                // Only the first row is used. These casts unbox, so the columns must be exactly
                // int and, for RenewLimits, tinyint; a NULL arrives as DBNull and throws
                // InvalidCastException. The locals shadow the wrapper properties of the same
                // names, while TypeAndBench below is not shadowed and reads the current dsObject.
                Int32 Id = (Int32)tblParameters.Rows[0]["Id"];
                Int32 UnitsToDelete = (Int32)tblParameters.Rows[0]["UnitsToDelete"];
                Int32 CaseProtocol = (Int32)tblParameters.Rows[0]["CaseProtocol"];
                Int32 TimeLimitProtocol = (Int32)tblParameters.Rows[0]["TimeLimitProtocol"];
                Int32 UnitsToKeep = (Int32)tblParameters.Rows[0]["UnitsToKeep"];
                Int32 CaseMain = (Int32)tblParameters.Rows[0]["CaseMain"];
                Int32 TimeLimitMain = (Int32)tblParameters.Rows[0]["TimeLimitMain"];
                Byte RenewLimits = (Byte)tblParameters.Rows[0]["RenewLimits"];

                // Fill Settings Object
                dsObject = new DeleteSettingsObject(Id, UnitsToDelete, CaseProtocol, TimeLimitProtocol, UnitsToKeep, CaseMain, TimeLimitMain, RenewLimits, TypeAndBench);

                // Fill Textboxes
                OnPropertyChanged("TimeLimitMain");
                // The dsObject setter announces only itself, so the text-box properties are
                // notified by name here; FillProperties refreshes the radio buttons afterwards.
                OnPropertyChanged("TimeLimitProtocol");
                OnPropertyChanged("UnitsToKeep");
                OnPropertyChanged("UnitsToDelete");

                // Create Copy of Settings
                dsObjectOriginal = new DeleteSettingsObject(Id, UnitsToDelete, CaseProtocol, TimeLimitProtocol, UnitsToKeep, CaseMain, TimeLimitMain, RenewLimits, TypeAndBench);
            }
        }

        private Boolean SaveChangesToDatabase() {

            // Save Settings Object
            if (tblParameters.Rows.Count != 0) {
                // Edits row 0 in place so its RowState becomes Modified; adapter.Update sends only
                // rows with pending changes, and an empty table sends nothing yet still reports
                // success.
                DataRow dr = tblParameters.Rows[0];
                dr.BeginEdit();
                dr["Id"] = Id;
                dr["UnitsToDelete"] = UnitsToDelete;
                dr["CaseProtocol"] = CaseProtocol;
                dr["TimeLimitProtocol"] = TimeLimitProtocol;
                dr["UnitsToKeep"] = UnitsToKeep;
                dr["CaseMain"] = CaseMain;
                dr["TimeLimitMain"] = TimeLimitMain;
                dr["RenewLimits"] = RenewLimits;
                dr.EndEdit();
            }

            // Update Database
            SqlCommand cmd = new SqlCommand();
            // SqlCommandBuilder derives the UPDATE statement from this SELECT, which needs a
            // primary key or unique column on DeleteParameters. The adapter opens con for the
            // update and closes it again if it was closed before.
            cmd.CommandText = "SELECT * FROM DeleteParameters";
            cmd.Connection = con;

            SqlDataAdapter adapter = new SqlDataAdapter(cmd);
            SqlCommandBuilder commandBuilder = new SqlCommandBuilder(adapter);

            try {
                adapter.Update(tblParameters);
                UiMessage.Display(LangResource.LangResource.DelSetMsgChangesSuccess, "", UiMessage.eType.Info);
                return true;
            } catch (Exception ex) {
                UiMessage.Display(LangResource.LangResource.DelSetMsgChangesFail, ex.Message, UiMessage.eType.Error);
                return false;
            }

        }

        private void FillProperties() {

            // Filling object properties
            if (dsObject != null) {

                // Writes the backing fields rather than the public setters, so loading never opens
                // a login dialog or triggers the case setters' cross-clearing; the notifications
                // below then refresh the bound controls together. Any CaseMain other than 1 counts
                // as off.
                if (CaseMain == 1) boolMain = true;
                else boolMain = false;

                OnPropertyChanged("BoolMain");

                // CaseProtocol 0 clears everything, and 1 to 4 turns protocol deletion on with
                // exactly that case; any other value leaves the protocol flags as they were.
                switch (CaseProtocol) {
                    case 0:
                        boolProt = false;
                        boolCase1 = false;
                        boolCase2 = false;
                        boolCase3 = false;
                        boolCase4 = false;
                        break;
                    case 1:
                        boolProt = true;
                        boolCase1 = true;
                        boolCase2 = false; boolCase3 = false; boolCase4 = false;
                        break;
                    case 2:
                        boolProt = true;
                        boolCase2 = true;
                        boolCase1 = false; boolCase3 = false; boolCase4 = false;
                        break;
                    case 3:
                        boolProt = true;
                        boolCase3 = true;
                        boolCase1 = false; boolCase2 = false; boolCase4 = false;
                        break;
                    case 4:
                        boolProt = true;
                        boolCase4 = true;
                        boolCase1 = false; boolCase2 = false; boolCase3 = false;
                        break;
                }

                OnPropertyChanged("BoolProt");
                OnPropertyChanged("BoolCase1");
                OnPropertyChanged("BoolCase2");
                OnPropertyChanged("BoolCase3");
                OnPropertyChanged("BoolCase4");
            }
        }

        private void PrintChanges() {
            // Builds one line of old/new pairs for the fields that differ, for example "
            // TimeLimitMain: 12/6" after the heading text. TypeAndBench and RenewLimits are not
            // listed, and when nothing is appended no message is shown.
            String str = LangResource.LangResource.DelSetMsgParamChanged;

            // Build Message
            if (!(dsObject.CaseMain == dsObjectOriginal.CaseMain))
                str = str + " CaseMain: " + dsObjectOriginal.CaseMain + "/" + dsObject.CaseMain;

            if (!(dsObject.CaseProtocol == dsObjectOriginal.CaseProtocol))
                str = str + " CaseProtocol: " + dsObjectOriginal.CaseProtocol + "/" + dsObject.CaseProtocol;

            if (!(dsObject.TimeLimitMain == dsObjectOriginal.TimeLimitMain))
                str = str + " TimeLimitMain: " + dsObjectOriginal.TimeLimitMain + "/" + dsObject.TimeLimitMain;

            if (!(dsObject.TimeLimitProtocol == dsObjectOriginal.TimeLimitProtocol))
                str = str + " TimeLimitProtocol: " + dsObjectOriginal.TimeLimitProtocol + "/" + dsObject.TimeLimitProtocol;

            if (!(dsObject.UnitsToKeep == dsObjectOriginal.UnitsToKeep))
                str = str + " UnitsToKeep: " + dsObjectOriginal.UnitsToKeep + "/" + dsObject.UnitsToKeep;

            if (!(dsObject.UnitsToDelete == dsObjectOriginal.UnitsToDelete))
                str = str + " UnitsToDelete: " + dsObjectOriginal.UnitsToDelete + "/" + dsObject.UnitsToDelete;

            // Print Message
            if (str != LangResource.LangResource.DelSetMsgParamChanged)
                UiMessage.Display("", SelectedDatabase.Name + ": " + str, UiMessage.eType.Info);
        }

        private void CheckChanges() {

            // Both flags are reset on every call, so the result of an earlier Save never carries
            // over.
            isChanged = false;
            isDelChangedOnly = false;

            if (!(dsObject.CaseMain == dsObjectOriginal.CaseMain)) isChanged = true;
            if (!(dsObject.CaseProtocol == dsObjectOriginal.CaseProtocol)) isChanged = true;
            if (!(dsObject.TimeLimitMain == dsObjectOriginal.TimeLimitMain)) isChanged = true;
            if (!(dsObject.TimeLimitProtocol == dsObjectOriginal.TimeLimitProtocol)) isChanged = true;
            if (!(dsObject.UnitsToKeep == dsObjectOriginal.UnitsToKeep)) isChanged = true;
            if (!(dsObject.TypeAndBench == dsObjectOriginal.TypeAndBench)) isChanged = true;

            // UnitsToDelete is checked last so isDelChangedOnly can tell whether anything else
            // already differed. Example: a change to UnitsToDelete alone gives isChanged true and
            // isDelChangedOnly true; changes to UnitsToDelete and CaseMain give isDelChangedOnly
            // false.
            if (!(dsObject.UnitsToDelete == dsObjectOriginal.UnitsToDelete)) {
                if (isChanged.Equals(false)) isDelChangedOnly = true; else isDelChangedOnly = false;
                isChanged = true;
            }

        }

        #endregion

        #region Parameter Validation

        /// <summary>
        /// The command manager calls this repeatedly, and each call queries the database for the
        /// table. Save is allowed only when the table exists, a row of it was loaded and dsObject
        /// reports itself valid.
        /// </summary>
        private Boolean CanSave() {

            Boolean boolTable = false;
            Boolean boolValid = false;

            // An empty connection string means no database has been selected yet; the table lookup
            // is skipped and saving stays disabled.
            if (!String.IsNullOrEmpty(SqlConBuilder.ConnectionString))
                boolTable = SqlDbObjectsAccess.DatabaseTableExists(SqlConBuilder, "DeleteParameters");

            if (_dsObject != null) {
                // Without a loaded row there is nothing to write back, so saving stays off even
                // when dsObject reports itself valid.
                if (boolTable && tblParameters != null && tblParameters.Rows.Count != 0) boolValid = _dsObject.IsValid;
                else boolValid = false;
            }

            if (boolTable & boolValid) return true;
            else return false;

        }

        #endregion

        #region BackgroundWorker

        private void bgw_DoWork(object sender, DoWorkEventArgs e) {

            BackgroundWorker worker = sender as BackgroundWorker;

            //Before doing anything else update form controls
            IsBusy = bgw.IsBusy;
            IsComboBoxEnabled = !bgw.IsBusy;
            IsEnabled = !bgw.IsBusy;

            // Exceptions from either procedure are not caught here; BackgroundWorker hands them to
            // bgw_RunWorkerCompleted as e.Error.
            if (bgwOperation == "InitTimeLimits") InitTimeLimits(worker, e);
            if (bgwOperation == "PreviewTimeLimits") PreviewTimeLimits(worker, e);

        }

        private void bgw_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e) {

            if (e.Error != null) {     // An Error Occurred

                // ExecuteNonQuery threw before Close could run, so the connection may still be
                // open; closing it lets the next run call Open, which would throw on an already
                // open connection.
                if (con.State == ConnectionState.Open)
                    con.Close();

                if (bgwOperation == "InitTimeLimits") UiMessage.Display(LangResource.LangResource.DelSetMsgRenewFail + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);
                if (bgwOperation == "PreviewTimeLimits") UiMessage.Display(LangResource.LangResource.DelSetMsgPreviewFail + LangResource.LangResource.AppMsgDetails, e.Error.Message, UiMessage.eType.Error);

            } else if (e.Cancelled) {  // Operation Cancelled



            } else {                   // Operation Successfull

                if (bgwOperation == "InitTimeLimits")
                    UiMessage.Display(LangResource.LangResource.DelSetMsgRenewSuccess, "", UiMessage.eType.Info);

                // After a successful preview, the TimeLimitsOfTypesPreview table is read and
                // opened as a new active tab.
                if (bgwOperation == "PreviewTimeLimits") {

                    // Open Summary as Preview
                    DataTable tablePreview1 = SqlDbObjectsAccess.GetDataTable(SqlConBuilder, "TimeLimitsOfTypesPreview");
                    TablePreviewViewModel3 workspacePreview1 =
                        new TablePreviewViewModel3(SqlConBuilder, tablePreview1, LangResource.LangResource.DelSetMsgSumPreview, " (" + SelectedDatabase.InitialCatalog + ")");

                    // Add Workspace
                    _workspaces.Add(workspacePreview1);
                    SetActiveWorkspace(workspacePreview1);

                }
            }

            //When bgw finished reset form controls
            IsBusy = bgw.IsBusy;
            // BackgroundWorker clears IsBusy before raising this event, so these lines re-enable
            // the editor and combo box after every outcome, errors included.
            IsComboBoxEnabled = !bgw.IsBusy;
            IsEnabled = !bgw.IsBusy;

        }

        private void InitTimeLimits(BackgroundWorker worker, DoWorkEventArgs e) {

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandType = CommandType.StoredProcedure;
            // CommandTimeout is in seconds, so each procedure may run for up to 15 minutes before
            // SqlClient aborts it.
            cmd.CommandTimeout = 900;

            // TypeAndBench selects the _TypeAndBench variant of the procedure; the renew
            // procedures get no parameters.
            if (TypeAndBench) cmd.CommandText = "TimeLimitsRenew_TypeAndBench";
            else cmd.CommandText = "TimeLimitsRenew";

            con.Open();
            cmd.ExecuteNonQuery();
            con.Close();

        }

        private void PreviewTimeLimits(BackgroundWorker worker, DoWorkEventArgs e) {

            SqlCommand cmd = new SqlCommand();
            cmd.Connection = con;
            cmd.CommandTimeout = 900;
            cmd.CommandType = CommandType.StoredProcedure;

            if (TypeAndBench) cmd.CommandText = "TimeLimitsPreview_TypeAndBench";
            else cmd.CommandText = "TimeLimitsPreview";

            // The current, possibly unsaved, values go to the preview procedure, so the preview
            // shows the effect of edits before Save; the parameter names must match the
            // procedure's own.
            cmd.Parameters.AddWithValue("@trans", dsObject.UnitsToKeep);
            cmd.Parameters.AddWithValue("@months", dsObject.TimeLimitProtocol);
            cmd.Parameters.AddWithValue("@main", dsObject.CaseMain);
            cmd.Parameters.AddWithValue("@prot", dsObject.CaseProtocol);
            cmd.Parameters.AddWithValue("@lim", dsObject.TimeLimitMain);

            con.Open();
            cmd.ExecuteNonQuery();
            con.Close();

        }

        #endregion

        #region IDataErrorInfo Members

        /*
         * The IDataErrorInfo members delegate to the inner DeleteSettingsObject.
        */

        string IDataErrorInfo.Error {
            get {
                return (_dsObject as IDataErrorInfo).Error;
            }
        }

        /// <summary>
        /// WPF calls this for each bound property during validation, and each call also schedules a
        /// requery, so CanSave and its database lookup run again after every validation.
        /// </summary>
        string IDataErrorInfo.this[string propertyName] {
            get {
                string error = null;

                // Delegate to the inner DeleteSettingsObject instance
                error = (_dsObject as IDataErrorInfo)[propertyName];

                // Notify the CommandManager that the CanExecute value for the command will need to be refreshed
                CommandManager.InvalidateRequerySuggested();

                return error;
            }
        }

        #endregion
    }
}
