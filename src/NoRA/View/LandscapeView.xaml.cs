/*
 * Landscape layout built on AutoFontSizeView; it binds its XAML to the main view model passed in
 * and subscribes to that model's property changes.
 */
using Xamarin.Forms;

namespace NoRA.View
{
    public partial class LandscapeView : XFControls.AutoFontSizeView
    {
        MainViewModel _viewModel;

		public LandscapeView(MainViewModel viewModel)
		{
			InitializeComponent ();
            _viewModel = viewModel;


			BindingContext = _viewModel;

            _viewModel.PropertyChanged += _viewModel_PropertyChanged;
		}
        private void _viewModel_PropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
        }
	}
}
