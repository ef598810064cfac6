/*
 * Receives Firebase Cloud Messaging data messages in an Android service, logs the sender at debug
 * level and passes the message's key/value data, as a new dictionary, to PushNotification.Show.
 */
using Android.App;
using Android.Util;
using Firebase.Messaging;
using PushNotifications;
using System.Collections.Generic;

namespace FCMNotifications
{
    [Service]
    [IntentFilter(new[] { "com.google.firebase.MESSAGING_EVENT" })]
    public class MyFirebaseMessagingService : FirebaseMessagingService
    {
        const string TAG = "MyFirebaseMsgService";
        public override void OnMessageReceived(RemoteMessage message)
        {
            Log.Debug(TAG, "From: " + message.From);
            PushNotification.Show(new Dictionary<string, string>(message.Data));
        }
    }
}
