using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for FITaskView.xaml
    /// </summary>
    public partial class FITaskView : UserControl
    {
        public FITaskView()
        {
            InitializeComponent();
        }
    }
}
