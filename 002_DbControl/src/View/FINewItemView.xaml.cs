using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for FINewItemView.xaml
    /// </summary>
    public partial class FINewItemView : UserControl
    {
        public FINewItemView()
        {
            InitializeComponent();
        }
    }
}
