using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for FIArchiveView.xaml
    /// </summary>
    public partial class FIArchiveView : UserControl
    {
        public FIArchiveView()
        {
            InitializeComponent();
        }
    }
}
