using System.Windows.Controls;
using DbControl.Model;
using DbControl.ViewModel;

namespace DbControl.View
{
    public partial class DistributeFilesView : UserControl
    {
        public DistributeFilesView()
        {
            InitializeComponent();
        }

        private void ServerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the tab closes, the view model is gone before the list empties.
            if (DataContext is DistributeFilesViewModel viewModel)
                Utility.UpdateSelection(viewModel.SelectedServers, e.RemovedItems, e.AddedItems);
        }
    }
}
