using System.Collections.ObjectModel;
using System.Windows;
using DbControl.Model;

namespace DbControl
{
    /// <summary>
    /// Shows the log of a finished run under a title that tells how it ended.
    /// </summary>
    public partial class ResultWindow : Window
    {
        public ResultWindow(string title, ObservableCollection<InfoItem> log)
        {
            InitializeComponent();
            Title = title;
            TitleText.Text = title;
            LogList.ItemsSource = log;
        }
    }
}
