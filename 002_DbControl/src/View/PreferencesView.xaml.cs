/*
 * Code-behind that only builds the XAML content, with no logic.
 */
using System.Windows.Controls;

namespace DbControl.View
{
    public partial class PreferencesView : UserControl
    {
        public PreferencesView()
        {
            InitializeComponent();
        }
    }
}
