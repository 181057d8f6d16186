using System.Windows;
using DbControl.Model;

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
    }
}
