using System.Collections.Generic;
using Newtonsoft.Json;
using Xamarin.Essentials;

namespace ZenteRen
{
    public partial class HelpTexts
    {
        /// <summary>
        /// Outer key is language, inner key is help entry number.
        /// </summary>
        private static Dictionary<string, Dictionary<int, string>> _languageData;
        private static string _currentLanguage;
    }
}
