// Stand-in for Microsoft.AppCenter, .Analytics and .Crashes (packages not served here): the
// called members only. Nothing is sent anywhere; each call is recorded as "appcenter: ...".
using System;
using System.Linq;

namespace Microsoft.AppCenter
{
    public static class AppCenter
    {
        public static void Start(string appSecret, params Type[] services)
        {
            StandIn.DeviceOutput.Print("appcenter", "start " + string.Join(", ", services.Select(s => s.Name)));
        }
    }
}

namespace Microsoft.AppCenter.Analytics
{
    /// <summary>
    /// Only named as a service in AppCenter.Start.
    /// </summary>
    public static class Analytics
    {
    }
}

namespace Microsoft.AppCenter.Crashes
{
    public static class Crashes
    {
        public static void TrackError(Exception exception)
        {
            StandIn.DeviceOutput.Print("appcenter", "error " + exception);
        }
    }
}
