/*
 * Edits one FIArchive from the factory model. Path and Location write straight into the archive
 * object and raise change notifications, while Servers exposes the factory's shared server
 * collection as the choices for Location.
 */
using System.Collections.ObjectModel;
using DbControl.Model;

namespace DbControl.ViewModel
{
    public class FIArchiveViewModel : WorkspaceViewModel
    {
        #region Attributes
        private readonly FactoryModel _factoryModel;
        #endregion
        #region Properties
        private FIArchive _archive;
        public FIArchive Archive
        {
            get { return _archive; }
            set
            {
                if (value == _archive) return;
                _archive = value;
                OnPropertyChanged("Archive");
            }
        }
        /// <summary>
        /// Returns the FactoryModel's own collection object, so servers added elsewhere, for
        /// example through FIServerViewModel.AddToFactoryData, appear in this list.
        /// </summary>
        public ObservableCollection<FIServer> Servers
        {
            get { return _factoryModel.Server; }
        }
        #endregion
        /// <summary>
        /// Assigns the backing field directly, so no Archive change notification is raised while
        /// the editor is being built.
        /// </summary>
        public FIArchiveViewModel(FIArchive archive, FactoryModel factoryModel)
        {
            _factoryModel = factoryModel;
            _archive = archive;
        }

        #region Methods
        #region Getset Attributes
        public string Path
        {
            get { return Archive.Path; }
            set
            {
                if (value == Archive.Path) return;
                Archive.Path = value;
                OnPropertyChanged("Path");
            }
        }
        public FIServer Location
        {
            get { return Archive.Location; }
            set
            {
                if (value == Archive.Location) return;
                Archive.Location = value;
                OnPropertyChanged("Location");
            }
        }
        #endregion
        #endregion
    }
}
