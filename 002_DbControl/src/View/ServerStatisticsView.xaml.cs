/*
 * Code-behind that builds the XAML content and passes the export button's click to the view model.
 */
using System.Windows;
using System.Windows.Controls;
using DbControl.ViewModel;

namespace DbControl.View
{
    public partial class ServerStatisticsView : UserControl
    {
        public ServerStatisticsView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Needs a ServerStatisticsViewModel as data context; the PDF export itself happens there.
        /// </summary>
        private void ExportButton_Click(object sender, RoutedEventArgs e)
        {
            ((ServerStatisticsViewModel)DataContext).ExportToPDF();
        }
    }
}
