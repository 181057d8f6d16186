/*
 * Code-behind for a WPF user control that keeps its ListView's GridView columns sized to their
 * content. After each binding transfer into the list, the handler calls AutoSizeColumns, which
 * sets every column back to auto width and forces a new measure.
 */
namespace DbControl.View
{
    using System.Windows;
    using System.Windows.Controls;
    /// <summary>
    /// Interaction logic for TablePreview.xaml
    /// </summary>
    public partial class TablePreview : UserControl
    {
        //Autosize function for gidview
        public void AutoSizeColumns(GridView gridView)
        {
            //Force the re-calculation for each column
            if (gridView!=null)
            {
                foreach (var column in gridView.Columns)
                {
                    // The rendered width is set before NaN because reassigning NaN to an auto
                    // column alone would not make WPF measure it again.
                    if (double.IsNaN(column.Width))
                    {
                        column.Width = column.ActualWidth;
                    }
                    // Columns with a fixed width become auto-sized here as well.
                    column.Width = double.NaN;
                }
            }
        }
        private void ListView_TargetUpdated(object sender, System.Windows.Data.DataTransferEventArgs e)
        {
            // Gives null for a non-GridView view; AutoSizeColumns does nothing then.
            var gridView = (sender as ListView).View as GridView;
            AutoSizeColumns(gridView);
        }
        public TablePreview()
        {
            InitializeComponent();
        }
    }
}
