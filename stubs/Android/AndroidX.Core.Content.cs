// Stand-in for AndroidX.Core's ContextCompat.CheckSelfPermission, the called members only.
using Android.Content;
using Android.Content.PM;

namespace AndroidX.Core.Content
{
    public class ContextCompat
    {
        /// <summary>Granted once the device granted it (see AndroidDevice.IsGranted).</summary>
        public static Permission CheckSelfPermission(Context context, string permission)
        {
            return context.StandInDevice.IsGranted(permission) ? Permission.Granted : Permission.Denied;
        }
    }
}
