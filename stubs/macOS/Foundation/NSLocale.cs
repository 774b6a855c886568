// Stand-in (macOS frameworks): Foundation.NSLocale, made from the process's culture (the user's locale); its
// identifier has the form language_REGION, as on macOS.
using System.Globalization;

namespace Foundation
{
    public class NSLocale : NSObject
    {
        readonly CultureInfo _culture;

        public NSLocale(string identifier)
        {
            _culture = CultureInfo.GetCultureInfo(identifier.Replace('_', '-'));
            Identifier = identifier;
        }

        public static NSLocale CurrentLocale
        {
            get
            {
                var name = CultureInfo.CurrentCulture.Name;
                return new NSLocale(name.Contains('-') ? name.Replace('-', '_') : "en_US");
            }
        }

        public static string[] PreferredLanguages
        {
            get
            {
                var name = CultureInfo.CurrentUICulture.Name;
                return new[] { string.IsNullOrEmpty(name) ? "en-US" : name };
            }
        }

        public string Identifier { get; }

        public string GetLanguageCodeDisplayName(string code)
        {
            try
            {
                // The name comes in .NET's display language, whereas NSLocale gives it in the
                // language of the locale it is called on.
                return CultureInfo.GetCultureInfo(code).DisplayName;
            }
            catch (CultureNotFoundException)
            {
                return null;
            }
        }
    }
}
