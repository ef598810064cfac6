using System;







namespace XamarinTest.Droid

{
    /// <summary>

    /// This class provides the settings for the notifications

    /// </summary>

    class Notifications

    {

        /// <summary>

        /// Background Services notification IDs

        /// </summary>

        internal const int NOTIFICATION_BACKGROUND_SERVICE = 1000;



        /// <summary>

        /// Location Tracking notification IDs

        /// </summary>

        internal const int NOTIFICATION_EVENT = 2001;



        /// <summary>

        /// Buffer Data notification IDs

        /// </summary>

        internal const int NOTIFICATION_BUFFER_DATA = 1002;



        /// <summary>

        /// Cloud message notification IDs

        /// </summary>

        internal const int NOTIFICATION_CLOUD_MESSAGE = 1003;



        /// <summary>

        /// Empty Projs notification IDs

        /// </summary>

        internal const int NOTIFICATION_EMPTY_PROJS = 1005;



        /// <summary>

        /// Disconnection notification IDs

        /// </summary>

        internal const int NOTIFICATION_DISCONNECT = 1006;



        /// <summary>

        /// no user gesture notification ids

        /// </summary>

        internal const int NOTIFICATION_TIMEOUT = 1007;



        

        /// <summary>

        /// Database export notification IDs

        /// </summary>

        internal const int NOTIFICATION_EXPORT_START = 2000;



        /// <summary>
        /// A helper method to define an explicit intent for the calling Activity
        /// </summary>
        /// <param name="context"></param>
        /// <returns>Explicit intent to open the Activity</returns>
        internal static Android.Content.Intent CreateMainIntent(Android.Content.Context context, string _uurl)

        {

            // Explicit intent naming MainActivity, so the notice always reopens this screen and no
            // other.
            var notificationIntent = new Android.Content.Intent(context, typeof(MainActivity));

            // ActionMain with CategoryLauncher matches the launcher's own intent, so the existing
            // task is brought forward instead of a new one starting.
            notificationIntent.SetAction(Android.Content.Intent.ActionMain);

            // ClearTop drops any screens above MainActivity, and SingleTop hands the intent to the
            // running instance rather than making a second one.
            notificationIntent.SetFlags(

                Android.Content.ActivityFlags.ClearTop |

                Android.Content.ActivityFlags.SingleTop);

            notificationIntent.AddCategory(Android.Content.Intent.CategoryLauncher);

            // A null link adds no extra, so readers must expect "UniqueUrl" to be absent.
            if (_uurl != null)

            {

                notificationIntent.PutExtra("UniqueUrl", _uurl);

            }

            return notificationIntent;

        }
    }
}
