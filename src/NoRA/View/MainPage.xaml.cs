using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Plugin.Settings;
using NoRA.Helper;

namespace NoRA.View
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MainPage : ContentPage
    {
        Xamarin.Forms.View _landscapeView = null;
        MainViewModel _viewModel;

        internal MainPage(MainViewModel viewModel)
        {
            InitializeComponent();
            NavigationPage.SetHasNavigationBar(this, false);
            _viewModel = viewModel;

            // Only LandscapeView2 is ever built. Every SizeChanged, including the first layout
            // pass, assigns that same view, so the page has no content before then.
            _landscapeView = new LandscapeView2(_viewModel);

            SizeChanged += (sender, e) =>
            {
                Content = this._landscapeView;
            };
        }

        async void ShowSettingsPage()
        {
        }

        /// <summary>
        /// Before layout Width and Height are -1, so this returns false. A square page also counts
        /// as not portrait.
        /// </summary>
        public static bool IsPortrait(Page p)
        {
            return p.Width < p.Height;
        }

        public IMainViewModel GetMainViewModel()
        {
            return _viewModel;
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Restarts the update timer when the page is back on screen, e.g. after a page pushed
            // over it was popped.
            _viewModel.StartUpdateTimer();
        }
        protected override void OnDisappearing()
        {
            // Stops the controller's update timer whenever the page leaves the screen.
            if (_viewModel != null)
            {
                _viewModel.StopUpdateTimer();
            }
            base.OnDisappearing();
        }
        protected override void OnParentSet()
        {
            base.OnParentSet();
            // A page taken out of its navigation or master-detail page is not shown again: its
            // controller and model are closed.
            if (Parent == null)
            {
                _viewModel.Close();
            }
        }
    }
}
