// Stand-in for Rg.Plugins.Popup (package not served here): Pages.PopupPage, the called members only.
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page shown over the current page by PopupNavigation.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public bool IsAnimationEnabled { get; set; } = true;

        /// <summary>
        /// True: a tap beside the popup closes it (the device host pops it).
        /// </summary>
        public bool CloseWhenBackgroundIsClicked { get; set; } = true;
    }
}
