/*
 * Code-behind for a WPF user control whose ListView columns are refitted after each binding
 * update. The TargetUpdated handler hands the list's GridView to AutoSizeColumns, which makes
 * every column auto-sized to its current content.
 */
namespace DbControl.View
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for CopySummaryView.xaml
    /// </summary>
    public partial class CopySummaryView : UserControl
    {
        //Autosize function for gidview
        public void AutoSizeColumns(GridView gridView)
        {
            //Force the re-calculation for each column
            if (gridView!=null)
            {
                foreach (var column in gridView.Columns)
                {
                    // Setting NaN on a column already at NaN changes nothing, so the measured
                    // width is set first. That way the following NaN triggers a new measure.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    // Columns that had a fixed width are switched to auto width too.
                    column.Width = double.NaN;
                }
            }
        }
        private void ListView_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // A view other than a GridView gives null here, which AutoSizeColumns skips.
            var gridView = (sender as ListView).View as GridView;
            AutoSizeColumns(gridView);;
        }
        public CopySummaryView()
        {
            InitializeComponent();
        }
    }
}
