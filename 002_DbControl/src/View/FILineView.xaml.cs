using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for FILineView.xaml
    /// </summary>
    public partial class FILineView : UserControl
    {
        public FILineView()
        {
            InitializeComponent();
        }
    }
}
