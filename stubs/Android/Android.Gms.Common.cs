// Stand-in for Xamarin.GooglePlayServices.Base's Android.Gms.Common: the device has Play
// services, the called members only.
using Android.Content;

namespace Android.Gms.Common
{
    public class ConnectionResult
    {
        public const int Success = 0;
    }

    public class GoogleApiAvailability
    {
        public static GoogleApiAvailability Instance { get; } = new GoogleApiAvailability();

        public int IsGooglePlayServicesAvailable(Context context)
        {
            return ConnectionResult.Success;
        }

        /// <summary>Success is no error to resolve.</summary>
        public bool IsUserResolvableError(int errorCode)
        {
            return false;
        }
    }
}
