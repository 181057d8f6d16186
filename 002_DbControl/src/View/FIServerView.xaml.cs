using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for FIServerView.xaml
    /// </summary>
    public partial class FIServerView : UserControl
    {
        public FIServerView()
        {
            InitializeComponent();
        }
    }
}
