using System.Windows;
using DbControl.Model;
using DbControl.ViewModel;

namespace DbControl
{
    /// <summary>
    /// The application: holds the settings and module trees that the view models share.
    /// </summary>
    public partial class App : Application
    {
        public static DbControlSettings Settings;
        public static bool IsExpanded;
        public static ModuleTree ProdDbModTree;
        public static ModuleTree ShrinkDbModTree;

        /// <summary>
        /// Opens the main window. The view model is created here, on the UI thread of the running
        /// application, because its constructor starts a DispatcherTimer.
        /// </summary>
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var window = new MainWindow();
            window.DataContext = new MainWindowViewModel(true);
            window.Show();
        }
    }
}
