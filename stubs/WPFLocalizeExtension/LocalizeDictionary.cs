// Stand-in for the localization library, which is not served here: only the members DbControl
// calls. A key "Assembly:Dictionary:Key" is read from that assembly's resource named Dictionary
// in Culture; setting the culture switches the UI culture and tells the bindings of every
// Loc extension to read their texts again.
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Threading;
using System.Windows.Data;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary : INotifyPropertyChanged
    {
        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        private readonly Dictionary<string, ResourceManager> resourceManagers = new Dictionary<string, ResourceManager>();

        public event PropertyChangedEventHandler PropertyChanged;

        public CultureInfo Culture
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(Binding.IndexerName));
            }
        }

        public string this[string key]
        {
            get
            {
                string[] parts = key.Split(':');
                string dictionary = parts[0] + ":" + parts[1];
                if (!resourceManagers.TryGetValue(dictionary, out ResourceManager resourceManager))
                {
                    Assembly assembly = Assembly.Load(parts[0]);
                    string resource = assembly.GetManifestResourceNames().First(n => n.EndsWith("." + parts[1] + ".resources"));
                    resourceManager = new ResourceManager(resource.Substring(0, resource.Length - ".resources".Length), assembly);
                    resourceManagers[dictionary] = resourceManager;
                }
                return resourceManager.GetString(parts[2], Culture);
            }
        }
    }
}
