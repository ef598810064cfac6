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

        private IrasProject m_proj = null;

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
            // view was open. The closed view lets go of its model, so the model neither polls for
            // it nor draws into it any more; a Fbf page also ends the elevated FBF activity.
            if (m_proj != null)
            {
                if (FBFIsShown == true)
                {
                    m_proj.FbfModel.FbfModelView = null;
                    m_proj.Api.StopElevatedFBFActivity();
                }
                if (FATIsShown == true)
                {
                    m_proj.FatModel.HideFat();
                    m_proj.FatModel.FatModelView = null;
                    // The mode is set before the tab is activated so that the tab opens already in
                    // event mode.
                    Content_Event.Instance.ContentMode = Content_Event.ContentMode_e.Events;
                    m_proj.AlarmModel.ActivateTab(Constants.LAYER_OVERVIEW, true);
                }
            }

            // Flags are cleared after the switch-back because the check above reads FATIsShown.
            FBFIsShown = false;
            FATIsShown = false;
            IsShown = false;
        }
    }
}
