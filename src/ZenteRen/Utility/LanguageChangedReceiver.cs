/*
 * Reacts to a system locale change by setting the text language from the app setting or the system
 * locale, then reconnecting every project.
 */
using Android.App;
using Android.Content;
using Android.Content.Res;

namespace ZenteRen.Utility
{
    /// <summary>
    /// Receiver zur ursprachenänderung
    /// </summary>
    [BroadcastReceiver]
    [IntentFilter(new string[] { Intent.ActionLocaleChanged }, Categories = new string[] { Intent.CategoryDefault })]
    public class LanguageChangedReceiver : BroadcastReceiver
    {
        public override void OnReceive(Context context, Intent intent)
        {
            if (intent.Action != null && intent.Action == Intent.ActionLocaleChanged)
            {
                //System Sprachänderung
                switch (XamarinTest.Settings.Sprache)
                {
                    // An explicit Deutsch or English setting ignores the system locale; only Auto
                    // or an unknown value follows it.
                    case "Deutsch":
                        Txt.CurrentLanguage = "DE";
                        break;

                    case "English":
                        Txt.CurrentLanguage = "EN";

                        break;
                    //Standard also auto:
                    case "Auto":
                    default:
                        // Any system language other than de selects EN; a French locale, for
                        // example, gives EN.
                        if (Resources.System.Configuration.Locale.Language.ToLower() == "de")
                        {
                            Txt.CurrentLanguage = "DE";
                        }
                        else
                        {
                            Txt.CurrentLanguage = "EN";
                        }
                        break;
                }

                // Runs after Txt.CurrentLanguage is set, so every project from GetProjects
                // reconnects with the new language already in place.
                foreach (IrasProject proj in Iras.Instance.GetProjects())
                {
                    proj.Api.ForceReconnect();
                }
            }
        }
    }
}
