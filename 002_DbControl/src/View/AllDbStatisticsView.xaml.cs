using System.Windows.Controls;
using DbControl.Model;
using DbControl.ViewModel;

namespace DbControl.View
{
    public partial class AllDbStatisticsView : UserControl
    {
        public AllDbStatisticsView()
        {
            InitializeComponent();
        }

        private void DatabaseList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // When the tab closes, the view model is gone before the list empties.
            if (DataContext is AllDbStatisticsViewModel viewModel)
                Utility.UpdateSelection(viewModel.SelectedDatabases, e.RemovedItems, e.AddedItems);
        }
    }
}
