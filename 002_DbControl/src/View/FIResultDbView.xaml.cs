using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for FIResultDbView.xaml
    /// </summary>
    public partial class FIResultDbView : UserControl
    {
        public FIResultDbView()
        {
            InitializeComponent();
        }
    }
}
