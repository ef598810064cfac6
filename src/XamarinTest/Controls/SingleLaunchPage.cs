using ZenteRen;
using Plugin.Settings;
using XamarinTest;
using Xamarin.Forms;
using Xamarin.Essentials;

namespace XamarinTest.Controls
{
    /// <summary>
    /// Host page for one special view. Static flags record which view is open so other code can
    /// check it without holding a reference to the page.
    /// </summary>
    internal class SingleLaunchPage : ContentPage
    {
        public enum ContentType
        {
            ContentType_Fat,
            ContentType_Fbf
        };

        /// <summary>
        /// These flags are static, so opening a second page overwrites the state of the first, and
        /// closing either one clears them all.
        /// </summary>
        public static bool FBFIsShown { get; set; }

        public static bool FATIsShown { get; set; }

        public static bool IsShown { get; set; }

        /// <summary>
        /// The project is kept in a static field, so the latest constructor call decides which
        /// project OnDisappearing uses.
        /// </summary>
        private static IrasProject m_proj = null;

        public SingleLaunchPage(View _content, ContentType _contenttype, ZenteRen.IrasProject _proj = null)
        {
            // The navigation bar is shown only on iOS; other platforms have no bar and rely on the
            // system back action.
            NavigationPage.SetHasNavigationBar(this, (Device.RuntimePlatform == Device.iOS ? true : false));
            this.Content = _content;

            switch (_contenttype)
            {
                case ContentType.ContentType_Fat:
                    FATIsShown = true;
                    break;
                case ContentType.ContentType_Fbf:
                    FBFIsShown = true;
                    break;
            }

            IsShown = true;
            m_proj = _proj;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            // Switching back to the event list happens only when a project was given and the Fat
            // view was open; a Fbf page just clears its flags.
            if (m_proj != null)
            {
                if (FATIsShown == true)
                {
                    // The mode is set before the tab is activated so that the tab opens already in
                    // event mode.
                    Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.Events;
                    m_proj.AlarmModel.ActivateTab(2000, true);
                }
            }

            // Flags are cleared after the switch-back because the check above reads FATIsShown.
            FBFIsShown = false;
            FATIsShown = false;
            IsShown = false;
        }
    }
}
