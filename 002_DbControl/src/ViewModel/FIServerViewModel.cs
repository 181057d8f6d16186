/*
 * Builds a new FIServer for the add-item panel and, when the panel's Add runs, appends it to the
 * factory model's Server collection; Name and IsLocal write straight into that new object.
 */
using DbControl.Model;

namespace DbControl.ViewModel
{
    public class FIServerViewModel : WorkspaceViewModel
    {
        #region Attributes
        private readonly FactoryModel _factoryModel;
        #endregion
        #region Properties
        private FIServer _server;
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
        #endregion
        /// <summary>
        /// The only constructor creates a new server, so this editor serves for adding locations,
        /// not for editing existing ones.
        /// </summary>
        public FIServerViewModel(FactoryModel factoryModel)
        {
            _factoryModel = factoryModel;
            Server = new FIServer();
        }

        #region Methods
        #region Getset Attributes
        public string Name
        {
            get { return Server.Name; }
            set
            {
                if (value == Server.Name) return;
                Server.Name = value;
                OnPropertyChanged("Name");
            }
        }
        public bool IsLocal
        {
            get { return Server.IsLocal; }
            set
            {
                if (value == Server.IsLocal) return;
                Server.IsLocal = value;
                OnPropertyChanged("IsLocal");
            }
        }
        #endregion

        public void AddToFactoryData()
        {
            // The same collection backs the Servers lists of the archive, result-database and task
            // editors, so the new location becomes selectable there.
            _factoryModel.Server.Add(Server);
        }
        #endregion
    }
}
