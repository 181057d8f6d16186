/*
 * Code-behind for a WPF user control that refits the columns of its ListView's GridView whenever
 * bound data reaches the list. Columns left in auto mode would otherwise keep widths measured for
 * earlier rows.
 */
namespace DbControl.View
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for AllTablesView.xaml
    /// </summary>
    public partial class AllTablesView : UserControl
    {
        //Autosize function for gidview
        public void AutoSizeColumns(GridView gridView)
        {
            //Force the re-calculation for each column
            if (gridView!=null)
            {
                foreach (var column in gridView.Columns)
                {
                    // NaN means auto width. Copying ActualWidth in first makes the NaN below a
                    // real change, which forces WPF to measure the column again.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    // A column that had a fixed width also ends up in auto mode here.
                    column.Width = double.NaN;
                }
            }
        }
        private void ListView_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // If the view is not a GridView, this yields null and AutoSizeColumns does nothing.
            var gridView = (sender as ListView).View as GridView;
            AutoSizeColumns(gridView);
        }
        public AllTablesView()
        {
            InitializeComponent();
        }
    }
}
