/*
 * Returns the help text for the current language, loading the language tables on first use.
 */
using System;
using System.Collections.Generic;

namespace ZenteRen
{
    public partial class HelpTexts
    {
        [System.Diagnostics.DebuggerStepThrough]
        public static String Get(HelpText help)
        {
            if (_languageData == null)
            {
                Init();
            }

            // A missing language or a missing entry, keyed by the enum's integer value, gives an
            // empty string rather than null.
            if (_languageData.ContainsKey(_currentLanguage) && _languageData[_currentLanguage].ContainsKey((int)help))
            {
                return _languageData[_currentLanguage][(int)help];
            }

            return "";
        }
    }
}
