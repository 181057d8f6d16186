using System.Windows.Controls;

namespace DbControl.View
{
    public partial class ServerStatisticsView : UserControl
    {
        public ServerStatisticsView()
        {
            InitializeComponent();
        }
    }
}
