/*
 * Portrait layout whose XAML bindings resolve against the view model passed to its constructor.
 */
using Xamarin.Forms;

namespace NoRA.View
{
    public partial class PortraitView : ContentView
    {
        private IMainViewModel _viewModel;

        public PortraitView(IMainViewModel viewModel)
        {
            InitializeComponent();
            _viewModel = viewModel;

            BindingContext = _viewModel;
        }
    }
}
