using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for NewDbTreeView.xaml
    /// </summary>
    public partial class NewDbTreeView : UserControl
    {
        public NewDbTreeView()
        {
            InitializeComponent();
        }
    }
}
