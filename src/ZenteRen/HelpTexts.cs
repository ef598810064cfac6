using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ZenteRen
{
    public partial class HelpTexts
    {
        private const string HELP_RESOURCE = "XamarinTest.Resources.HelpTexts.json";

        /// <summary>
        /// Outer key is language, inner key is help entry number.
        /// </summary>
        private static Dictionary<string, Dictionary<int, string>> _languageData;

        /// <summary>
        /// Follows the app language, so a language change applies to the next help popup.
        /// </summary>
        private static string _currentLanguage => Txt.CurrentLanguage;

        /// <summary>
        /// Loads the help topics of every language from the embedded Resources/HelpTexts.json
        /// ({"DE":{"TopicName":"&lt;Base64 of HTML&gt;"},"EN":{…}}), in the form HelpPopup shows.
        /// </summary>
        public static void Init()
        {
            Dictionary<string, Dictionary<string, string>> data;
            using (var stream = typeof(HelpTexts).Assembly.GetManifestResourceStream(HELP_RESOURCE))
            using (var reader = new StreamReader(stream))
            {
                data = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd());
            }

            var languageData = new Dictionary<string, Dictionary<int, string>>();
            foreach (var lang in data)
            {
                var topics = new Dictionary<int, string>();
                foreach (var topic in lang.Value)
                {
                    topics[(int)(HelpText)Enum.Parse(typeof(HelpText), topic.Key)] = topic.Value;
                }
                languageData[lang.Key] = topics;
            }
            _languageData = languageData;
        }
    }
}
