/*
 * Presents one FICollector for editing. Name and Location write through to whichever collector is
 * current. Servers exposes the factory model's server collection so a view can list servers next
 * to the collector. Changes raise notifications only when the value differs.
 */
using System.Collections.ObjectModel;
using DbControl.Model;

namespace DbControl.ViewModel
{
    /// <summary>
    /// ViewModel for each FICollector object.
    /// </summary>
    public class FICollectorViewModel : WorkspaceViewModel
    {
        private readonly DbControl.Model.FactoryModel _factoryModel;
        /// <summary>
        /// Not readonly, so Collector can be swapped after construction. Replacing it raises only a
        /// Collector notification, not Name or Location.
        /// </summary>
        private DbControl.Model.FICollector _collector;

        public DbControl.Model.FICollector Collector
        {
            get { return _collector; }
            set
            {
                if (value == _collector)
                    return;

                _collector = value;
                base.OnPropertyChanged("Collector");
            }
        }

        public ObservableCollection<FIServer> Servers
        {
            // Returns whatever the factory model's Server property gives. It is read on every
            // access, not cached here.
            get { return _factoryModel.Server; }
        }

        #region Constructor

        /// <summary>
        /// Neither argument is checked. A null collector makes Name and Location throw when read,
        /// and a null factory model does the same for Servers.
        /// </summary>
        public FICollectorViewModel(DbControl.Model.FICollector collector, DbControl.Model.FactoryModel factoryModel)
        {
            _factoryModel = factoryModel;
            _collector = collector;
        }

        #endregion // Constructor

        #region FICollector Properties

        public string Name
        {
            get { return Collector.Name; }
            set
            {
                if (value == Collector.Name)
                    return;

                Collector.Name = value;
                base.OnPropertyChanged("Name");
            }
        }

        public FIServer Location
        {
            get { return Collector.Location; }
            set
            {
                if (value == Collector.Location)
                    return;

                Collector.Location = value;
                base.OnPropertyChanged("Location");
            }
        }

        #endregion // FICollector Properties
    }
}
