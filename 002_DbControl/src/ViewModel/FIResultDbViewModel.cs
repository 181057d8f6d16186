/*
 * Edits a line's result database, an FISqlDb, mostly through its SqlServer settings. Every
 * property reads and writes the model object directly and raises a change notification.
 * IntegratedSecurity also keeps IsSqlLogin as its opposite, so the view can switch the SQL login
 * fields on or off. Password is handed to the view only as asterisks, and the setter merges masked
 * input back into the stored value.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using DbControl.Model;
using DbControl.DataAccess;

namespace DbControl.ViewModel
{
    public class FIResultDbViewModel : WorkspaceViewModel
    {
        #region Attributes
        private readonly FactoryModel _factoryModel;
        private readonly DbObjectRepository _dbObjectRepository;
        #endregion

        #region Properties
        private FISqlDb _resultDb;
        public FISqlDb ResultDb
        {
            get { return _resultDb; }
            set
            {
                if (value == _resultDb) return;
                _resultDb = value;
                OnPropertyChanged("ResultDb");
            }
        }
        /// <summary>
        /// The same shared server collection the other editors use, offered as the choices for
        /// Location.
        /// </summary>
        public ObservableCollection<FIServer> Servers
        {
            get { return _factoryModel.Server; }
        }
        #endregion
        
        public FIResultDbViewModel(FISqlDb resultDb, FactoryModel factoryModel, DbObjectRepository dbObjectRepository)
        {
            _factoryModel = factoryModel;
            _resultDb = resultDb;
            _dbObjectRepository = dbObjectRepository;
            // Seeds IsSqlLogin from the stored setting, because the IntegratedSecurity setter,
            // which normally keeps the two in step, does not run while the editor is built.
            if (!IntegratedSecurity)
                IsSqlLogin = true;
            else
                IsSqlLogin = false;
        }

        #region Methods
        #region Getset Attributes
        public string Name
        {
            get { return ResultDb.Name; }
            set
            {
                if (value == ResultDb.Name) return;
                ResultDb.Name = value;
                OnPropertyChanged("Name");
            }
        }
        public string Instance
        {
            // display the string "default" if the instance is empty
            get { if (string.IsNullOrEmpty(ResultDb.SqlServer.Name)) return "default"; else return ResultDb.SqlServer.Name; }
            set
            {
                // Compares with the stored name, not the displayed one. Example: an empty stored
                // name shows as default, and typing MAIN differs from the empty string, so MAIN is
                // stored.
                if (value == ResultDb.SqlServer.Name) return;
                ResultDb.SqlServer.Name = value;
                OnPropertyChanged("Instance");
            }
        }
        public string UserId
        {
            get { return ResultDb.SqlServer.UserId; }
            set
            {
                if (value == ResultDb.SqlServer.UserId) return;
                ResultDb.SqlServer.UserId = value;
                OnPropertyChanged("UserId");
            }
        }
        public string Password
        {
            // The view only ever gets asterisks. Leading asterisks written back stand for the
            // stored characters they mask, so only the characters typed after them are new.
            get { return HidePassword(ResultDb.SqlServer.Password); }
            set
            {
                // Example: stored abc shows as ***, and typing d gives ***d, kept = 3, so abcd is
                // stored. Deleting down to * keeps one character and stores a. Input without
                // leading asterisks replaces the password completely. Asterisks beyond the stored
                // length stay literal: stored ab with input **** becomes ab**.
                string stored = ResultDb.SqlServer.Password ?? "";
                int kept = Math.Min(value.TakeWhile(c => c == '*').Count(), stored.Length);
                value = stored.Substring(0, kept) + value.Substring(kept);
                // The merged value is what gets compared, so sending back the unchanged mask
                // raises no notification.
                if (value == ResultDb.SqlServer.Password) return;
                ResultDb.SqlServer.Password = value;
                OnPropertyChanged("Password");
            }
        }
        /// <summary>
        /// Masks the password with asterisks
        /// </summary>
        private string HidePassword(string password)
        {

            // One asterisk per character, so the mask has the same length as the password; the
            // Password setter relies on this to map each leading asterisk to one stored character.
            // An empty password gives an empty string.
            string strPasswd = "";
            for (int i = 0; i < password.Length; i++)
            {
                strPasswd += "*";
            }
            return strPasswd;

        }
        public bool IntegratedSecurity
        {
            get { return ResultDb.SqlServer.IntegratedSecurity; }
            set
            {
                if (value == ResultDb.SqlServer.IntegratedSecurity) return;
                ResultDb.SqlServer.IntegratedSecurity = value;
                // IsSqlLogin is updated before the IntegratedSecurity notification, so bindings
                // that react to either one see a consistent pair.
                IsSqlLogin = !value;
                OnPropertyChanged("IntegratedSecurity");
            }
        }



        public FIServer Location
        {
            get { return ResultDb.SqlServer.Location; }
            set
            {
                if (value == ResultDb.SqlServer.Location) return;
                ResultDb.SqlServer.Location = value;
                OnPropertyChanged("Location");
            }
        }

        // True when the SQL login is used instead of integrated security.
        private bool isSqlLogin;
        public bool IsSqlLogin
        {
            get { return isSqlLogin; }
            set
            {
                if (value == isSqlLogin) return;
                isSqlLogin = value;
                OnPropertyChanged("IsSqlLogin");
            }
        } 
        #endregion
        #endregion
    }
}
