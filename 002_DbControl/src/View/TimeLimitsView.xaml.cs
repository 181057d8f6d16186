/*
 * Code-behind for a WPF user control that refits its ListView columns whenever bound data arrives.
 * The TargetUpdated handler passes the list's GridView to AutoSizeColumns. That method gives every
 * column auto width and forces it to measure against the rows now shown.
 */
namespace DbControl.View
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for TimeLimitsView.xaml
    /// </summary>
    public partial class TimeLimitsView : UserControl
    {
        //Autosize function for gidview
        public void AutoSizeColumns(GridView gridView)
        {
            //Force the re-calculation for each column
            if (gridView!=null)
            {
                foreach (var column in gridView.Columns)
                {
                    // An auto column is pinned to its actual width first, so that resetting it to
                    // NaN is a change and the column re-measures.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    // Any fixed width is dropped here, so every column ends up auto-sized.
                    column.Width = double.NaN;
                }
            }
        }
        private void ListView_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // Null when the list's view is not a GridView, in which case no column is touched.
            var gridView = (sender as ListView).View as GridView;
            AutoSizeColumns(gridView);
        }
        public TimeLimitsView()
        {
            InitializeComponent();
        }
    }
}
