// Stand-in for Xamarin.Forms.Platform.Android's FormsAppCompatActivity: hosts the Forms
// Application on the device (Application.Current, the main page laid out to the screen and
// appearing, start/sleep/resume from the activity's lifecycle, back key to the page), the called
// members only.
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using StandIn;

namespace Xamarin.Forms.Platform.Android
{
    public class FormsAppCompatActivity : global::Android.App.Activity
    {
        private Application m_application;
        private Page m_shownPage;
        private List<Page> m_visiblePages = new List<Page>();
        private bool m_started;
        private bool m_sleeping;

        public static int TabLayoutResource { get; set; }
        public static int ToolbarResource { get; set; }

        protected void LoadApplication(Application application)
        {
            Application.SetCurrentApplication(application);
            m_application = application;
            application.PropertyChanged += Application_PropertyChanged;
            StandInDevice.ScreenChanged += LayoutPage;
            FormsPlatform.NavigationChanged += FormsPlatform_NavigationChanged;
            ShowPage(application.MainPage);
        }

        private void Application_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Application.MainPage))
                ShowPage(m_application.MainPage);
        }

        /// <summary>
        /// The page becomes the screen: it appears, and the pages it shows (say, a navigation
        /// page's current page) appear and disappear as it navigates, as a renderer would make them.
        /// </summary>
        private void ShowPage(Page page)
        {
            if (page == m_shownPage)
                return;
            m_shownPage?.SendDisappearing();
            m_shownPage = page;
            m_visiblePages = new List<Page>();
            if (page == null)
                return;
            FormsPlatform.Attach(page);
            page.SendAppearing();
            m_visiblePages = FormsPlatform.VisiblePages(page);
        }

        private void FormsPlatform_NavigationChanged()
        {
            if (!StandInDevice.Activities.Contains(this))
            {
                FormsPlatform.NavigationChanged -= FormsPlatform_NavigationChanged;
                StandInDevice.ScreenChanged -= LayoutPage;
                return;
            }
            if (m_shownPage == null)
                return;
            List<Page> visible = FormsPlatform.VisiblePages(m_shownPage);
            foreach (Page gone in m_visiblePages.Except(visible))
                gone.SendDisappearing();
            foreach (Page shown in visible.Except(m_visiblePages))
                shown.SendAppearing();
            m_visiblePages = visible;
        }

        private void LayoutPage()
        {
            AndroidDevice device = StandInDevice;
            Device.Info.CurrentOrientation = device.WidthPixels > device.HeightPixels ? Internals.DeviceOrientation.Landscape : Internals.DeviceOrientation.Portrait;
            if (m_shownPage != null)
                FormsPlatform.Layout(m_shownPage);
        }

        /// <summary>The first resume starts the application; later ones resume it.</summary>
        protected override void OnResume()
        {
            base.OnResume();
            if (m_application == null)
                return;
            if (!m_started)
            {
                m_started = true;
                m_application.SendStart();
            }
            else if (m_sleeping)
            {
                m_application.SendResume();
            }
            m_sleeping = false;
        }

        protected override void OnPause()
        {
            base.OnPause();
            if (m_application == null)
                return;
            m_sleeping = true;
            m_application.SendSleep();
        }

        /// <summary>The page handles the back key first (a NavigationPage pops); else the activity finishes.</summary>
        public override void OnBackPressed()
        {
            if (m_application?.MainPage?.SendBackButtonPressed() == true)
                return;
            base.OnBackPressed();
        }
    }
}
