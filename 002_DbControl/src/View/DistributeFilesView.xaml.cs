using System.Windows.Controls;

namespace DbControl.View
{
    public partial class DistributeFilesView : UserControl
    {
        public DistributeFilesView()
        {
            InitializeComponent();
        }
    }
}
