using System;
using System.ComponentModel;
using System.Globalization;
using System.Threading;
using LX500_StatusMon.Properties;

namespace LX500_StatusMon
{
    internal delegate void LanguageChangedDelegate();

    /// <summary>
    /// The languages the program offers, numbered from 1 as the Language setting keeps them
    /// (0 there means none is chosen yet). The description is the name shown in the list.
    /// </summary>
    internal enum Languages
    {
        [Description("English")] English = 1,
        [Description("Italiano")] Italian = 2
    }

    /// <summary>
    /// Switches the culture the string resources are looked up in.
    /// </summary>
    internal class LanguagesST
    {
        // Culture names by Languages number
        private static readonly string[] CultureNames = { "", "en", "it" };
        private static readonly LanguagesST MyInstance = new LanguagesST();

        private LanguagesST()
        {
        }

        public static LanguagesST Instance
        {
            get { return MyInstance; }
        }

        public void SetLanguage(Languages language)
        {
            CultureInfo culture = CultureInfo.GetCultureInfo(CultureNames[(int)language]);
            Thread.CurrentThread.CurrentUICulture = culture;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        /// <summary>
        /// Takes the language of the current culture (English when the program does not offer it)
        /// and saves it as the chosen language.
        /// </summary>
        public void SetCurrentCultureLanguage()
        {
            Languages language = LanguageOf(CultureInfo.CurrentCulture);
            Settings.Default.Language = (int)language;
            Settings.Default.Save();
            SetLanguage(language);
        }

        public Languages GetCurrentLanguage()
        {
            return LanguageOf(CultureInfo.CurrentUICulture);
        }

        private static Languages LanguageOf(CultureInfo culture)
        {
            int index = Array.IndexOf(CultureNames, culture.TwoLetterISOLanguageName);
            return index > 0 ? (Languages)index : Languages.English;
        }
    }
}
