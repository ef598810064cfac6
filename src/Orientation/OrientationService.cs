/*
 * Implements IOrientationService on Android for the Xamarin.Forms DependencyService by setting the
 * requested orientation of MainActivity.Instance to landscape, portrait or unspecified.
 */
using Android.Content.PM;

using XamarinTest.Droid;

[assembly: Xamarin.Forms.Dependency(typeof(Orientation.OrientationService))]
namespace Orientation
{
  public class OrientationService : IOrientationService
  {
    public void Landscape()
    {
      MainActivity.Instance.RequestedOrientation = ScreenOrientation.Landscape;
    }

    public void Portrait()
    {
      MainActivity.Instance.RequestedOrientation = ScreenOrientation.Portrait;
    }

    public void Any()
    {
      MainActivity.Instance.RequestedOrientation = ScreenOrientation.Unspecified;
    }
  }
}
