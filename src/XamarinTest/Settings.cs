/*
 * Exposes the app's saved preferences as static properties backed by the Plugin.Settings key-value
 * store. Each getter reads the store on every access and returns its given default when the key is
 * absent. Each setter writes straight through, so this class caches no value.
 */
using Plugin.Settings;
using Plugin.Settings.Abstractions;

namespace XamarinTest
{
  /// <summary>
  /// This is the Settings static class that can be used in your Core solution or in any
  /// of your client applications. All settings are laid out the same exact way with getters
  /// and setters. 
  /// </summary>
  public static class Settings
    {
        /// <summary>
        /// Names of setting kinds. The properties below store under their own string keys, which do
        /// not all equal these member names.
        /// </summary>
        public enum SettingVal_e { VordergrundUpdateIntervall, HintergrundUpdateIntervall, Debug, Autostart, IdleTimerIntervall, OverwieStepCount,ProjectPopout,ShowFAT,PushOnForeground, KeepDisplayOn,Theme,Sprache,WindowVisible }
        /// <summary>
        /// Choices for Sprache, in display order. The constants are compile-time values, so the
        /// list holds them even though it is declared before them.
        /// </summary>
        public static System.Collections.Generic.List<string> Sprachen = new System.Collections.Generic.List<string>() { SPRACHE_AUTO, SPRACHE_DEUTSCH, SPRACHE_ENGLISH};

        public const string SPRACHE_AUTO = "Auto",
                            SPRACHE_DEUTSCH = "Deutsch",
                            SPRACHE_ENGLISH = "English";

    /// <summary>
    /// CrossSettings.Current resolves the platform's settings store, and every property goes
    /// through it.
    /// </summary>
    private static ISettings AppSettings
    {
      get
      {
        return CrossSettings.Current;
      }
    }
        /// <summary>
        /// The key strings are the stored identity. Renaming one leaves saved values unreachable,
        /// and the getter then falls back to its default, here 1.
        /// </summary>
        public static int VordergrundUpdateIntervall
        {
            get => AppSettings.GetValueOrDefault("VordergrundUpdateIntervall", 1);
            set => AppSettings.AddOrUpdateValue("VordergrundUpdateIntervall", value);
        }

        public static int HintergrundUpdateIntervall
        {
            get => AppSettings.GetValueOrDefault("HintergrundUpdateIntervall", 10);
            set => AppSettings.AddOrUpdateValue("HintergrundUpdateIntervall", value);
        }
        public static int OverviewItemsPerStep
        {
            get => AppSettings.GetValueOrDefault("OverviewItemsPerStep", 100);
            set => AppSettings.AddOrUpdateValue("OverviewItemsPerStep", value);
        }
        public static string Theme
        {
            get => AppSettings.GetValueOrDefault("Theme", "IRAS");
            set => AppSettings.AddOrUpdateValue("Theme", value);
        }
        /// <summary>
        /// Defaults to SPRACHE_AUTO, the first entry of Sprachen.
        /// </summary>
        public static string Sprache
        {
            get => AppSettings.GetValueOrDefault("Sprache", SPRACHE_AUTO);
            set => AppSettings.AddOrUpdateValue("Sprache", value);
        }
        /// <summary>
        /// Boolean defaults differ: Debug, ShowFAT and WindowVisible start false, the others true.
        /// </summary>
        public static bool Debug
        {
            get => AppSettings.GetValueOrDefault("Debug", false);
            set => AppSettings.AddOrUpdateValue("Debug", value);
        }
        public static bool Autostart
        {
            get => AppSettings.GetValueOrDefault("Autostart", true);
            set => AppSettings.AddOrUpdateValue("Autostart", value);
        }
        /// <summary>
        /// Returns 30 until a value has been stored.
        /// </summary>
        public static int IdleTimer
        {
            get => AppSettings.GetValueOrDefault("IdleTimer", 30);
            set => AppSettings.AddOrUpdateValue("IdleTimer", value);
        }
        public static bool ProjectPopout
        {
            get => AppSettings.GetValueOrDefault("ProjectPopout", true);
            set => AppSettings.AddOrUpdateValue("ProjectPopout", value);
        }

        public static bool ShowFAT
        {
            get => AppSettings.GetValueOrDefault("ShowFAT", false);
            set => AppSettings.AddOrUpdateValue("ShowFAT", value);
        }
        public static bool ShowPushOnForeground
        {
            get => AppSettings.GetValueOrDefault("ShowPushOnForeground", true);
            set => AppSettings.AddOrUpdateValue("ShowPushOnForeground", value);
        }
        public static bool KeepDisplayOn
        {
            get => AppSettings.GetValueOrDefault("KeepDisplayOn", true);
            set => AppSettings.AddOrUpdateValue("KeepDisplayOn", value);
        }
        public static bool WindowVisible
        {
            get => AppSettings.GetValueOrDefault("WindowVisible", false);
            set => AppSettings.AddOrUpdateValue("WindowVisible", value);
        }

    }
}
