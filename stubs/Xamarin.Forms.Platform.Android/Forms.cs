// Stand-in for Xamarin.Forms.Platform.Android's Forms.Init: makes Xamarin.Forms core run on the
// stand-in device (platform services on the device's main thread, device info and idiom, the
// system resources Application needs, alerts and action sheets shown by the device).
using Android.Content;
using Android.OS;
using StandIn;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Platform.Android;

namespace Xamarin.Forms
{
    public static class Forms
    {
        public static void Init(Context activity, Bundle bundle)
        {
            AndroidDevice device = AndroidDevice.Current;
            Device.SetIdiom(device.Idiom == "Phone" ? TargetIdiom.Phone : TargetIdiom.Tablet);
            Device.Info = new AndroidDeviceInfo(device);
            Device.PlatformServices = new AndroidPlatformServices(device);
            DependencyService.Register<ISystemResourcesProvider, AndroidSystemResourcesProvider>();
            DeviceDialogs.Subscribe();
        }
    }
}
