using System.Windows.Controls;

namespace DbControl.View
{
    public partial class AllDbStatisticsView : UserControl
    {
        public AllDbStatisticsView()
        {
            InitializeComponent();
        }
    }
}
