// Stand-ins for Android namespaces the app only names in using lines (Android.App.Job,
// Android.Telephony, Android.Views, Android.Widget, Javax.Net.Ssl). A
// namespace exists in C# only with a type in it, so each holds one empty class of the real API;
// nothing calls them.
namespace Android.App.Job
{
    public class JobScheduler
    {
    }
}

namespace Android.Telephony
{
    public class TelephonyManager
    {
    }
}

namespace Android.Views
{
    public class WindowManager
    {
    }
}

namespace Android.Widget
{
    public class Toast
    {
    }
}

namespace Javax.Net.Ssl
{
    public class HttpsURLConnection
    {
    }
}
