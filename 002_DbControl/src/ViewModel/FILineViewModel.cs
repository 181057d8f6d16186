/*
 * Edits an FILine that is shown in the factory tree, or builds a new one for the add-item panel.
 * Renaming goes through Name: it asks for confirmation on existing lines, propagates the new name
 * through the line, and saves the factory XML via FactoryTreeViewModel.Save. AddToFactoryData is
 * the step that puts a new line into the factory model.
 */
using System.Windows;
using DbControl.Model;

namespace DbControl.ViewModel
{
    public class FILineViewModel : WorkspaceViewModel
    {
        #region Attributes
        private readonly FactoryModel _factoryModel;
        private readonly FactoryTreeViewModel _factoryTreeViewModel;
        #endregion
        #region Properties
        private FILine _line;
        public FILine Line
        {
            get { return _line; }
            set
            {
                if (value == _line) return;
                _line = value;
                OnPropertyChanged("Line");
            }
        }
        #endregion
        /// <summary>
        /// Editor for an existing line, created when its node is selected in the tree; IsNewLine
        /// stays false, so renames must be confirmed.
        /// </summary>
        public FILineViewModel(FILine line, FactoryModel factoryModel, FactoryTreeViewModel factoryTreeViewModel)
        {
            _factoryModel = factoryModel;
            _factoryTreeViewModel = factoryTreeViewModel;
            Line = line;
        }

        /// <summary>
        /// This constructor is used for new lines. Because IsNewLine skips the confirmation,
        /// editing Name here saves through the factory tree at once.
        /// </summary>
        public FILineViewModel(FactoryModel factoryModel, FactoryTreeViewModel factoryTreeViewModel)
        {
            _factoryModel = factoryModel;
            _factoryTreeViewModel = factoryTreeViewModel;
            IsNewLine = true;
            Line = new FILine();
        }

        #region Methods
        #region Getset Attributes
        public string Name
        {
            get { return Line.Name; }
            set
            {
                if (value == Line.Name) return;

                MessageBoxResult mesRes;
                // Cancelling the message box leaves the name, the model and the saved XML
                // untouched, and raises no notification.
                if (!IsNewLine) 
                    mesRes = MessageBox.Show(LangResource.LangResource.FILineMsgChangeName, "Info", MessageBoxButton.OKCancel, MessageBoxImage.Asterisk);
                else
                    mesRes = MessageBoxResult.OK;
                if (mesRes == MessageBoxResult.OK)
                {
                    Line.Name = value;
                    Line.PropagateLineName(value);
                    OnPropertyChanged("Name");
                    //update xml VERY IMPORTANT!!
                    _factoryTreeViewModel.Save();
                }
            }
        }
        /// <summary>
        /// In this class only the new-line constructor sets it to true.
        /// </summary>
        private bool isNewLine;
        public bool IsNewLine
        {
            get { return isNewLine; }
            set
            {
                if (value == isNewLine) return;
                isNewLine = value;
                OnPropertyChanged("IsNewLine");
            }
        }
        #endregion

        public void AddToFactoryData()
        {
            // Propagation runs before the Add because adding raises Lines.CollectionChanged, whose
            // handler in FactoryTreeViewModel builds the line's tree node straight away.
            Line.PropagateLineName(Name);
            _factoryModel.Lines.Add(Line);
        }
        #endregion
    }
}
