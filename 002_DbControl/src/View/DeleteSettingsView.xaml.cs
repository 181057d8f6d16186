/*
 * Code-behind for a WPF user control that refits its ListView columns on each binding update and
 * warns on checkbox clicks. AutoSizeColumns gets the list's GridView from the TargetUpdated
 * handler and re-measures every column. A click handler shows a localized warning in a modal
 * message box.
 */
namespace DbControl.View
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for DeleteSettingsView.xaml
    /// </summary>
    public partial class DeleteSettingsView : UserControl
    {
        //Autosize function for gidview
        public void AutoSizeColumns(GridView gridView)
        {
            //Force the re-calculation for each column
            if (gridView!=null)
            {
                foreach (var column in gridView.Columns)
                {
                    // Assigning NaN to a column already at NaN would not re-measure it, so the
                    // rendered width is set first.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    // A column with a fixed width is turned into an auto-sized one here.
                    column.Width = double.NaN;
                }
            }
        }
        private void ListView_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            var gridView = (sender as ListView).View as GridView;
            AutoSizeColumns(gridView);
        }
        public DeleteSettingsView()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Runs on every click, whether the box becomes checked or cleared, and only informs; it
        /// changes no value.
        /// </summary>
        private void CheckBox_Click(object sender, RoutedEventArgs e)
        {
            MessageBox.Show(LangResource.LangResource.DelSetTypeAndBenchWarning, "Warning", MessageBoxButton.OK,MessageBoxImage.Exclamation);
        }
    }
}
