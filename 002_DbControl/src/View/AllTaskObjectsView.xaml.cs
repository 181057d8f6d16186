using System.Windows.Controls;

namespace DbControl.View
{
    public partial class AllTaskObjectsView : UserControl
    {
        public AllTaskObjectsView()
        {
            InitializeComponent();
        }
    }
}
