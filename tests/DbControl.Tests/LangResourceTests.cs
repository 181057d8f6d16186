using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Threading;
using DbControl.ViewModel;
using WPFLocalizeExtension.Engine;
using Xunit;

namespace DbControl.Tests
{
    public class LangResourceTests
    {
        /// <summary>
        /// The language menu's commands switch the texts that the views read through the
        /// localization extension, and tell its bindings to read them again. The main window's
        /// constructor needs WPF, so the commands run on a view model made without it.
        /// </summary>
        [Fact]
        public void PickedLanguageReachesTheTextsOfTheViews()
        {
            var saved = Thread.CurrentThread.CurrentUICulture;
            var main = (MainWindowViewModel)FormatterServices.GetUninitializedObject(typeof(MainWindowViewModel));
            var texts = LocalizeDictionary.Instance;
            var changed = new List<string>();
            PropertyChangedEventHandler handler = (sender, e) => changed.Add(e.PropertyName);
            texts.PropertyChanged += handler;
            try
            {
                main.PickENCommand.Execute(null);
                Assert.Equal("German", texts["DbControl:LangResource:MnuLangGe"]);
                main.PickGECommand.Execute(null);
                Assert.Equal("Deutsch", texts["DbControl:LangResource:MnuLangGe"]);
                Assert.Equal(new[] { "Item[]", "Item[]" }, changed);
            }
            finally
            {
                texts.PropertyChanged -= handler;
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }
    }
}
