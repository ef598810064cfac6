// Stand-in for AndroidX.Core's NotificationCompat (the pre-Android-8 notification builder), the
// called members only: the platform builder and styles of Android.App.Notification without a
// channel.
using Android.App;
using Android.Content;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder : Notification.Builder
        {
            public Builder(Context context) : base(context, null)
            {
            }
        }

        public class BigPictureStyle : Notification.BigPictureStyle
        {
        }

        public class BigTextStyle : Notification.BigTextStyle
        {
        }
    }
}
