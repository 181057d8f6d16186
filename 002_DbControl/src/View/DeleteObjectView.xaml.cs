using System.Windows.Controls;

namespace DbControl.View
{
    /// <summary>
    /// Interaction logic for DeleteObjectView.xaml
    /// </summary>
    public partial class DeleteObjectView : UserControl
    {
        public DeleteObjectView()
        {
            InitializeComponent();
        }
    }
}
