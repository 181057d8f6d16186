using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for ShrinkDbTreeView.xaml
    /// </summary>
    public partial class ShrinkDbTreeView : UserControl
    {
        public ShrinkDbTreeView()
        {
            InitializeComponent();
        }
    }
}
