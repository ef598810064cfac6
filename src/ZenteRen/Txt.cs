using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace ZenteRen
{
    /// <summary>
    /// Localised UI strings. The table ships embedded as Resources/Texts.json
    /// ({"KEY":{"DE":"…","EN":"…"}}) and is read once, on the first lookup.
    /// </summary>
    public static class Txt
    {
        private const string TEXT_RESOURCE = "XamarinTest.Resources.Texts.json";

        private static Dictionary<string, Dictionary<string, string>> m_texts;
        private static readonly object m_lock = new object();

        /// <summary>
        /// "DE" or "EN"; set at start from the app setting Sprache or the system locale.
        /// </summary>
        public static string CurrentLanguage { get; set; } = "DE";

        /// <summary>
        /// The text of the key in the current language. A key without a text gives the key name.
        /// </summary>
        public static string Get(this Text key)
        {
            var name = key.ToString();
            if (Texts.TryGetValue(name, out var langs) && langs.TryGetValue(CurrentLanguage, out var text))
            {
                return text;
            }
            return name;
        }

        private static Dictionary<string, Dictionary<string, string>> Texts
        {
            get
            {
                lock (m_lock)
                {
                    if (m_texts == null)
                    {
                        using (var stream = typeof(Txt).Assembly.GetManifestResourceStream(TEXT_RESOURCE))
                        using (var reader = new StreamReader(stream))
                        {
                            m_texts = JsonConvert.DeserializeObject<Dictionary<string, Dictionary<string, string>>>(reader.ReadToEnd());
                        }
                    }
                    return m_texts;
                }
            }
        }
    }
}
