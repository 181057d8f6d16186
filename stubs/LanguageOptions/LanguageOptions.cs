// Stand-in for the suite's language library, which is not served: only the members DbControl
// calls. Choosing a language hands that language's culture to the callback.
using System.Globalization;

namespace Quavoria.WpfTools.Language
{
    public class LanguageOptions
    {
        public enum eLangCode { EN, GE }

        public delegate void SetLanguageDelegate(CultureInfo culture);

        private SetLanguageDelegate setLanguage;
        private eLangCode selectedLanguage;

        public void SetLanguageCb(SetLanguageDelegate callback)
        {
            setLanguage = callback;
        }

        public eLangCode SelectedLanguage
        {
            get { return selectedLanguage; }
            set
            {
                selectedLanguage = value;
                setLanguage?.Invoke(new CultureInfo(value == eLangCode.GE ? "de" : "en"));
            }
        }
    }
}
