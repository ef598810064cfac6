using Android.App;
using Android.OS;

namespace NoRA.Droid
{
    /// <summary>
    /// Start of the stand-alone panel app: loads NoRA.App and tells it whether the activity is in
    /// the foreground.
    /// </summary>
    [Activity(Label = "NoRA", Theme = "@style/MainTheme")]
    public class NoraActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, IActivityState
    {
        public bool ActivityHasFocus { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            Xamarin.Forms.Forms.Init(this, bundle);
            LoadApplication(new App(this));
        }

        protected override void OnResume()
        {
            base.OnResume();
            ActivityHasFocus = true;
        }

        protected override void OnPause()
        {
            base.OnPause();
            ActivityHasFocus = false;
        }
    }
}
