/*
 * Code-behind for a WPF user control that resizes its ListView's GridView columns to fit new data.
 * When a binding transfers a value to the list, the handler passes the grid view to
 * AutoSizeColumns, which makes each column auto-sized again.
 */
namespace DbControl.View
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for DeleteLogView.xaml
    /// </summary>
    public partial class DeleteLogView : UserControl
    {
        //Autosize function for gidview
        public void AutoSizeColumns(GridView gridView)
        {
            //Force the re-calculation for each column
            if (gridView!=null)
            {
                foreach (var column in gridView.Columns)
                {
                    // An auto column is first pinned to its rendered width so that resetting it to
                    // NaN counts as a change and triggers a re-measure.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    // Fixed-width columns lose their width and become auto-sized as well.
                    column.Width = double.NaN;
                }
            }
        }
        private void ListView_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // Null when the view is not a GridView; AutoSizeColumns then leaves the columns alone.
            var gridView = (sender as ListView).View as GridView;
            AutoSizeColumns(gridView);
        }
        public DeleteLogView()
        {
            InitializeComponent();
        }
    }
}
