using System.Windows.Controls;
using DbControl.Model;
using DbControl.ViewModel;

namespace DbControl.View
{
    public partial class AllTaskObjectsView : UserControl
    {
        public AllTaskObjectsView()
        {
            InitializeComponent();
        }

        private void ServerList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the tab closes, the view model is gone before the list empties.
            if (DataContext is AllTaskObjectsViewModel viewModel)
                Utility.UpdateSelection(viewModel.SelectedServer, e.RemovedItems, e.AddedItems);
        }
    }
}
