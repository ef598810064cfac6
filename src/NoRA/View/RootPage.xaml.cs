/*
 * Master-detail shell that shows the master pane beside the detail in landscape and as a flyout in
 * portrait.
 */
using Xamarin.Forms;

namespace NoRA.View
{
    public partial class RootPage : MasterDetailPage
    {
        public RootPage()
        {
            InitializeComponent();

            MasterBehavior = MasterBehavior.SplitOnLandscape;
        }
    }
}
