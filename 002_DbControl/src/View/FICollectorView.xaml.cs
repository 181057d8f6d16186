using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for FICollectorView.xaml
    /// </summary>
    public partial class FICollectorView : UserControl
    {
        public FICollectorView()
        {
            InitializeComponent();
        }
    }
}
