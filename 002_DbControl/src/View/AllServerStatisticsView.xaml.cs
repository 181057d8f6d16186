/*
 * Code-behind that only builds the XAML content, with no logic.
 */
using System.Windows.Controls;

namespace DbControl.View
{
    public partial class AllServerStatisticsView : UserControl
    {
        public AllServerStatisticsView()
        {
            InitializeComponent();
        }
    }
}
