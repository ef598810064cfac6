/*
 * Checks two app-wide services that need no box. A locale broadcast switches Txt and HelpTexts
 * between English and German. The local log writes only the categories in its filter and stops
 * writing once disabled. Both tests change static state, so each restores it in finally: the
 * language to DE, and the filter cleared with local logging off.
 */
using System;
using System.IO;
using Xunit;
using ZenteRen;

namespace XamarinTest.Tests
{
    /// <summary>The rules the screens rest on: texts and help in the device's language, the log filter.</summary>
    [Collection("App")]
    public class FoundationTests
    {
        private readonly AppFixture m_app;

        public FoundationTests(AppFixture app)
        {
            m_app = app;
        }

        [Fact]
        public void LocaleChangeSwitchesTextsAndHelp()
        {
            try
            {
                m_app.Do("broadcast android.intent.action.LOCALE_CHANGED locale=en");
                // The English text is captured so it can be compared with the German text after
                // switching back.
                Assert.Equal("EN", Txt.CurrentLanguage);
                string english = Txt.Get(Text.Abbrechen);
                string englishHelp = HelpTexts.Get(HelpText.StatusBarLabel);

                m_app.Do("broadcast android.intent.action.LOCALE_CHANGED locale=de");
                Assert.Equal("DE", Txt.CurrentLanguage);
                Assert.Equal("Abbrechen", Txt.Get(Text.Abbrechen));
                // The German text must differ from the English one, showing the broadcast really
                // switched the text table.
                Assert.NotEqual(english, Txt.Get(Text.Abbrechen));
                Assert.NotEqual(englishHelp, HelpTexts.Get(HelpText.StatusBarLabel));
                Assert.False(string.IsNullOrEmpty(HelpTexts.Get(HelpText.StatusBarLabel)));
            }
            finally
            {
                // Sets the language directly rather than by broadcast, so German is restored even
                // if a broadcast step threw.
                Txt.CurrentLanguage = "DE";
            }
        }

        [Fact]
        public void LocalLogKeepsOnlyFilteredCategories()
        {
            string file = Path.Combine(m_app.DataDir, "filter.log");
            try
            {
                // The file is read right after Write, so the logged line must already be in the
                // file by then.
                Log.EnableLocalLog(file, true);
                Log.AddFilter(LogCategory.Revision);
                Log.Write(LogCategory.Revision, "runde gestartet");
                Log.Write(LogCategory.Network, "netz weg");
                string written = File.ReadAllText(file);
                Assert.Contains("runde gestartet", written);
                // Network is not in the filter, so its line is dropped.
                Assert.DoesNotContain("netz weg", written);

                Log.EnableLocalLog(file, false);
                Log.Write(LogCategory.Revision, "nach dem Abschalten");
                // After disabling, a filtered category is no longer appended, though the file
                // keeps its earlier lines.
                Assert.DoesNotContain("nach dem Abschalten", File.ReadAllText(file));
            }
            finally
            {
                Log.ClearFilter();
                Log.EnableLocalLog(file, false);
            }
        }
    }
}
