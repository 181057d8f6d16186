using System.Windows;

namespace DbControl
{
    /// <summary>
    /// The main window; its data context is the MainWindowViewModel set in App.OnStartup.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
        }
    }
}
