using System.Globalization;

namespace Launcher.Presentation
{
    /// <summary>
    /// Picks Spanish or English text from the current UI culture; Code is the language that
    /// PlayerLanguage.Select records.
    /// </summary>
    internal static class UiText
    {
        internal static string Code => CultureInfo.CurrentUICulture.TwoLetterISOLanguageName == "es" ? "es" : "en";

        internal static string T(string spanish, string english) => Code == "es" ? spanish : english;
    }
}
