using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using Quavoria.WpfTools.Language;
using WPFLocalizeExtension.Engine;
using Xunit;
using Lang = DbControl.LangResource.LangResource;

namespace DbControl.Tests
{
    public class LangResourceTests
    {
        /// <summary>
        /// Picks the language as the main window does: the language options hand the culture to
        /// the localize dictionary, whose culture the texts are read in.
        /// </summary>
        private static string[] TextsIn(LanguageOptions.eLangCode language)
        {
            var options = new LanguageOptions();
            options.SetLanguageCb(culture => LocalizeDictionary.Instance.Culture = culture);
            options.SelectedLanguage = language;
            return typeof(Lang).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(string))
                .Select(p => (string)p.GetValue(null))
                .ToArray();
        }

        [Fact]
        public void EveryTextExistsInEnglishAndGerman()
        {
            var saved = Thread.CurrentThread.CurrentUICulture;
            try
            {
                var english = TextsIn(LanguageOptions.eLangCode.EN);
                Assert.Equal("German", Lang.MnuLangGe);
                var german = TextsIn(LanguageOptions.eLangCode.GE);
                Assert.Equal("Deutsch", Lang.MnuLangGe);

                Assert.Equal(626, english.Length);
                Assert.All(english, text => Assert.False(string.IsNullOrWhiteSpace(text)));
                Assert.All(german, text => Assert.False(string.IsNullOrWhiteSpace(text)));
            }
            finally
            {
                Thread.CurrentThread.CurrentUICulture = saved;
            }
        }
    }
}
