/*
 * Holds the app's colours as static read-only properties. Most are built from a hex string on
 * every access, so nothing is cached and each read returns a new Color value. Theme_e has a single
 * member, so Themes always yields one name and CurrentTheme can only be IRAS.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;

namespace ZenteRen
{
    /// <summary>
    /// The app's colours. The theme is chosen once at start (App constructor, from the app setting
    /// Theme); a changed setting takes effect at the next start.
    /// </summary>
    static class IrasColors
    {
        /// <summary>
        /// Its member names are what Themes hands out, so renaming a member changes the name
        /// offered and stored.
        /// </summary>
        public enum Theme_e
        {
            IRAS
        }

        /// <summary>
        /// Starts as IRAS before any setting is applied.
        /// </summary>
        public static Theme_e CurrentTheme { get; set; } = Theme_e.IRAS;

        /// <summary>
        /// The names of all themes, as offered on the settings page and stored in the setting.
        /// </summary>
        public static List<string> Themes => Enum.GetNames(typeof(Theme_e)).ToList();

        /// <summary>
        /// Passes Xamarin's own transparent value through, so pages can take all their colours from
        /// this class.
        /// </summary>
        public static Color Transparent => Color.Transparent;

        public static Color AppBackground => Color.FromHex("#EEEEEE");
        public static Color Seperator => Color.FromHex("#B0B0B0");
        public static Color SubTextColor => Color.FromHex("#707070");
        public static Color LinkTextColor => Color.FromHex("#1565C0");
        public static Color StatusBarTextColor => Color.FromHex("#202020");

        public static Color ButtonColor => Color.FromHex("#B71C1C");
        public static Color ButtonTextColor => Color.White;

        public static Color TextBoxBackground => Color.White;
        public static Color TextBoxText => Color.Black;

        public static Color GliederungselementBackground => Color.White;
        public static Color GliederungselementTextcolor => Color.FromHex("#202020");

        /// <summary>
        /// Same hex as ListItemBackgroundHighlight. EventItem shows it behind the selected row and
        /// ListItemBackground behind the others.
        /// </summary>
        public static Color AktivesListElement => Color.FromHex("#F6D5D5");
        public static Color InaktivesListElementHeader => Color.FromHex("#E4E4E4");
        public static Color InaktivesListElementNonHeader => Color.White;
        public static Color EventListTextColor => Color.FromHex("#202020");

        public static Color ListItemBackground => Color.White;
        public static Color ListItemBackgroundHighlight => Color.FromHex("#F6D5D5");
        public static Color ListItemTextColor => Color.FromHex("#202020");

        public static Color TableAlternateBackground1 => Color.White;
        public static Color TableAlternateBackground2 => Color.FromHex("#F2F2F2");

        public static Color Navhintergrund => Color.FromHex("#D0D0D0");
        public static Color NavItemBorder => Color.FromHex("#A8A8A8");
        /// <summary>
        /// NavItemhintergrundSelected, ButtonColor and ProjectMenuItemBackHighlight share one hex,
        /// and the text on a selected item is NavElementActiveTextSelected. Changing one of them
        /// alone breaks that match.
        /// </summary>
        public static Color NavItemhintergrundSelected => Color.FromHex("#B71C1C");
        public static Color NavItemhintergrundUnselected => Color.FromHex("#E8E8E8");
        public static Color NavElementActiveTextSelected => Color.White;
        public static Color NavElementActiveTextUnselected => Color.FromHex("#202020");
        public static Color NavElementInActiveText => Color.FromHex("#A0A0A0");

        public static Color ProjectMenuBackground => Color.FromHex("#303030");
        public static Color ProjectMenuItemBack => Color.FromHex("#424242");
        public static Color ProjectMenuItemBackHighlight => Color.FromHex("#B71C1C");
        public static Color ProjectMenuItemBackWBProj => Color.FromHex("#5A5A5A");
        public static Color ProjectMenuTextColor => Color.White;
    }
}
