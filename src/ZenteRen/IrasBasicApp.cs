/*
 * Central Android helper for the app: a lazily created singleton that tracks running activities,
 * derives storage directories and builds and posts notifications. The three ShowNotification
 * overloads funnel into one, which on Android O and later hands everything to ShowNotificationOreo
 * and otherwise builds a NotificationCompat notification itself. Both paths build the same tap
 * intent through CreateMainIntent and pick a sound from the project's settings. For event
 * notifications they add the project's NotificationID to the id, so each project keeps its own
 * notification. CreateDirectorys creates the storage folders once storage permission is granted.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using AndroidX.Core.App;
using ZenteRen.BackgroundService;
using ZenteRen.IrasBasicCommon.Utility;
using System;
using System.Collections.Generic;
using System.IO;
using XamarinTest.Droid;

namespace ZenteRen
{
    class IrasBasicApp
    {
        internal const int NOTIFICATION_BACKGROUND_SERVICE = 1000;
        /// <summary>
        /// Event notifications use this value plus the project's NotificationID as both
        /// notification id and PendingIntent request code; e.g. NotificationID 7 gives 2008.
        /// </summary>
        internal const int NOTIFICATION_EVENT = 2001;
        internal const int NOTIFICATION_BUFFER_DATA = 1002;
        internal const int NOTIFICATION_CLOUD_MESSAGE = 1003;
        internal const int NOTIFICATION_EMPTY_PROJS = 1005;
        internal const int NOTIFICATION_DISCONNECT = 1006;
        internal const int NOTIFICATION_TIMEOUT = 1007;
        internal const int NOTIFICATION_PUSH_DEBUG = 1008;

        internal const int NOTIFICATION_EXPORT_START = 2000;

        private static IrasBasicApp _instance;
        /// <summary>
        /// Created on first read and reused afterwards, so all callers share the activity list and
        /// settings held here.
        /// </summary>
        public static IrasBasicApp Inst
        {
            get
            {
                if (_instance == null)
                {
                    _instance = new IrasBasicApp();
                }
                return _instance;
            }
        }

        #region Cache Dirs

        /// <summary>
        /// BuildVersionCodes.R is Android 11; from there on pictures go under the app's own
        /// external files directory, before it under the IrasBasic folder on shared external
        /// storage.
        /// </summary>
        internal static string PicDirectory
        {
            get
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                {
                    return PublicDocumentDirectory + "jpgCache/";
                }
                else
                {
                    return BaseDirectory + "jpgCache/";
                }
            }
        }

        /// <summary>
        /// Unlike PicDirectory, PDFs and files sit under the app's own external files directory on
        /// every Android version.
        /// </summary>
        internal static string PdfDirectory => PublicDocumentDirectory + "pdfs/";

        internal static string FileDirectory => PublicDocumentDirectory + "files/";

        /// <summary>
        /// aktuell: /stroage/emulated/0/IrasBasic
        /// </summary>
        internal static string BaseDirectory => Android.OS.Environment.ExternalStorageDirectory.Path + "/IrasBasic/";

        /// <summary>
        /// GetExternalFilesDir(null) gives the app's top-level external files directory; the
        /// trailing slash lets subfolder names be appended directly.
        /// </summary>
        internal static string PublicDocumentDirectory => Android.App.Application.Context.GetExternalFilesDir(null).AbsolutePath + "/";

        internal static string SoundDirectory => BaseDirectory + "Sounds/";

        #endregion

        internal static string AppName => Txt.Get(Text.AppNameIRAS);

        internal ISharedPreferences Preferences { get; set; }
        internal bool ServiceIsStarted { get; set; }

        internal bool IsFinishing { get; private set; }
        internal List<Activity> _runningActivitys = new List<Activity>();

        /// <summary>
        /// Duplicates are ignored, so FinishAllActivitys calls Finish at most once per registered
        /// activity.
        /// </summary>
        internal void AddActivity(Activity act)
        {
            if (!_runningActivitys.Contains(act))
            {
                _runningActivitys.Add(act);
            }
        }

        /// <summary>
        /// IsFinishing is set before any Finish call, so code running during shutdown can check it.
        /// Entries are taken from the head and removed after Finish, also when it throws.
        /// </summary>
        internal void FinishAllActivitys()
        {
            IsFinishing = true;
            // kills all allready opened, not shown and hidden activities (fcking android and they wanna not allow to finish instantly. instead its shown:/)
            while (_runningActivitys.Count > 0)
            {
                try
                {
                    _runningActivitys[0].Finish();
                }
                catch { }
                _runningActivitys.RemoveAt(0);
            }
        }

        /// <summary>
        /// Being async void, it can return before the permission check finishes and gives callers
        /// no task to await; every exception is caught and written with ConsoleWriteLine instead of
        /// escaping.
        /// </summary>
        internal async void CreateDirectorys()
        {
            try
            {
                var granted = await Systemtools.CheckStoragePermission();
                // When permission is denied no directory is created.
                if (granted)
                {
                    List<string> paths = new List<string>();
                    // Directory.CreateDirectory also creates missing parent folders, so below
                    // Android 11 the PDF and file folders still get their parent
                    // PublicDocumentDirectory although it is not listed.
                    if (Build.VERSION.SdkInt >= BuildVersionCodes.R)
                    {
                        paths = new List<string> { BaseDirectory, PublicDocumentDirectory, SoundDirectory, PicDirectory, PdfDirectory, FileDirectory };
                    }
                    else
                    {
                        paths = new List<string> { BaseDirectory, SoundDirectory, PicDirectory, PdfDirectory, FileDirectory };
                    }
                    foreach (var path in paths)
                    {
                        // Each path has its own try, so one failing directory does not stop the
                        // ones after it.
                        try
                        {
                            if (!Directory.Exists(path))
                                Directory.CreateDirectory(path);
                        }
                        catch (Exception ex)
                        {
                            Systemtools.ConsoleWriteLine(ex.ToString());
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Systemtools.ConsoleWriteLine(ex.ToString());
            }
        }

        /// <summary>
        /// Builds an explicit intent aimed at IrasBackgroundService from the given activity.
        /// </summary>
        internal Intent GetBackgroundServiceName(Activity context)
        {
            return new Intent(context, typeof(IrasBackgroundService));
        }

        /// <summary>
        /// Opens MainActivity; SingleTop with ClearTop removes activities above an existing
        /// MainActivity and hands that instance the intent instead of starting another. With _uurl
        /// set, _uurl and, if given, _projid go into the Project extra; e.g. ("u", "p", "+") stores
        /// ["u", "p"] under both Download and Project, while a null _uurl adds no extras.
        /// </summary>
        internal Intent CreateMainIntent(Context context, string _uurl, string _projid = null, string _download = null)
        {
            var resultIntent = new Intent(context, typeof(MainActivity));
            resultIntent.SetAction(Intent.ActionMain);
            resultIntent.SetFlags(ActivityFlags.SingleTop | ActivityFlags.ClearTop);
            resultIntent.AddCategory(Intent.CategoryLauncher);
            if (_uurl != null)
            {
                var l = new List<string> { _uurl };
                if (_projid != null)
                {
                    l.Add(_projid);
                }
                // A non-null _download adds the "Download" extra MainActivity reads; its value is
                // not read.
                if (_download != null)
                {
                    resultIntent.PutStringArrayListExtra("Download", l);
                }
                resultIntent.PutStringArrayListExtra("Project", l);
            }
            return resultIntent;
        }

        /// <summary>
        /// Picks one of two fixed resource ids, depending on whether the device runs Android 5.0
        /// (Lollipop) or later.
        /// </summary>
        internal static int getAppIcon()
        {
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
                return 2131165357;
            else
                return 2131165356;
        }

        /// <summary>
        /// Event shortcut: always id NOTIFICATION_EVENT with a fixed small icon and no caller
        /// PendingIntent. PushNotification passes _isfire false and _isPush true, so the first
        /// sound branch, which needs _isfire, is skipped.
        /// </summary>
        internal void ShowNotification(Context context, string text, string info, Bitmap _largeicon, IrasProject _proj, bool _isfire, bool _isPush = false, bool _withsound = true, bool _download = false)
        {
            ShowNotification(context, text, info, _withsound, NOTIFICATION_EVENT, 2131165499, _largeicon, _proj, _isfire, _isPush, _download);
        }

        /// <summary>
        /// Passes a null PendingIntent, so the tap action falls back to the intent built from id
        /// and project.
        /// </summary>
        internal void ShowNotification(Context context, string text, string info, bool sound, int id, int icon, Bitmap _largeicon, IrasProject _proj, bool _isfire, bool _isPush = false, bool _download = false)
        {
            ShowNotification(context, text, info, sound, id, icon, null, _largeicon, _proj, _isfire, _isPush, _download);
        }

        internal void ShowNotification(Context context, string text, string info, bool sound, int id, int icon, PendingIntent _intent, Bitmap _largeicon, IrasProject _proj, bool _isfire, bool _isPush = false, bool _download = false)
        {
            // From Android 8.0 (O) a notification needs a channel, so ShowNotificationOreo handles
            // it there; the code below runs only on older versions.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {
                ShowNotificationOreo(context, text, info, sound, id, icon, _intent, _largeicon, _proj, _isfire, _isPush, _download);
                return;
            }
            PendingIntent resultPendingIntent = null;
            // Event notifications with a project get request code 2001 + NotificationID, matching
            // the id used in Notify, and carry the project's URL and user id; _download becomes
            // "+" so the Download extra is added. All others share request code 0 and a plain
            // launcher intent.
            if (id == NOTIFICATION_EVENT && _proj != null)
            {
                resultPendingIntent = PendingIntent.GetActivity(context, id + _proj.NotificationID, CreateMainIntent(context, _proj.UniqueUrl, _proj.UserSettings.UniqueID, _download ? "+" : null), PendingIntentFlags.Immutable);
            }
            else
            {
                resultPendingIntent = PendingIntent.GetActivity(context, 0, CreateMainIntent(context, null), PendingIntentFlags.Immutable);
            }
            // A PendingIntent passed by the caller wins over the one built above.
            var builder = new NotificationCompat.Builder(context)
                .SetAutoCancel(true)
                .SetContentIntent(_intent ?? resultPendingIntent)
                .SetContentTitle(text);
            // With a large image the big picture style is used and info becomes its summary;
            // otherwise info is the content text and, from Android 4.2, the expanded view shows it
            // in full with the app name as summary.
            if (_largeicon != null && Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
            {
                builder.SetStyle(new NotificationCompat.BigPictureStyle().BigPicture(_largeicon)
                    .SetSummaryText(info));
            }
            else
            {
                builder.SetContentText(info);
                if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
                {
                    var bigtext = new NotificationCompat.BigTextStyle();
                    bigtext.BigText(info);
                    bigtext.SetSummaryText(IrasBasicApp.AppName);
                    builder.SetStyle(bigtext);
                }
            }

            builder.SetContentInfo("");
            builder.SetSmallIcon(icon);
            // Checked in order: the DIN fire sound when the project enables DINFeuerSound and this
            // is a fire event; else the project's own file if it exists in SoundDirectory and this
            // is a push; else the bundled default, replaced by the fire sound when
            // NotificationSound is "FeuerDIN". Without sound no sound or vibration is set.
            if (sound)
            {
                // Vibration pattern in milliseconds: wait 0, vibrate 250, pause 30, vibrate 90.
                builder.SetVibrate(new long[] { 0, 250, 30, 90 });
                if ((_proj != null && _proj.UserSettings.DINFeuerSound) & _isfire)
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + XamarinTest.Droid.Resource.Raw.FireAlarmDINsound);
                    Systemtools.ConsoleWriteLine("play " + uri.ToString());
                    builder.SetSound(uri);
                }
                else if (_proj != null && File.Exists(IrasBasicApp.SoundDirectory + _proj.UserSettings.NotificationSound) && _isPush)
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse("file:///" + IrasBasicApp.SoundDirectory + "/" + _proj.UserSettings.NotificationSound);
                    Systemtools.ConsoleWriteLine("play " + uri.ToString());
                    builder.SetSound(uri);
                }
                else
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + XamarinTest.Droid.Resource.Raw.notification);
                    if(_proj?.UserSettings.NotificationSound == "FeuerDIN" )
                    {
                        uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + XamarinTest.Droid.Resource.Raw.FireAlarmDINsound);
                    }
                    Systemtools.ConsoleWriteLine("play " + uri.ToString());
                    builder.SetSound(uri);
                }
            }
            NotificationManager notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            var notification = builder.Build();
            // Notify with an id already in use replaces that notification, so each project shows
            // one event at a time, while fixed ids replace the last notification of their kind.
            if (id == NOTIFICATION_EVENT && _proj != null)
            {
                id += _proj.NotificationID;
            }
            notificationManager.Notify(id, notification);
        }

        /// <summary>
        /// On Android O and later sound and vibration belong to the channel. Android keeps the
        /// settings a channel was first created with, so each sound choice gets its own channel id:
        /// "Allgemein" for the default sound, "DINFeuerTon" for the fire sound, the file name for a
        /// custom sound, "NoSound" when sound is off.
        /// </summary>
        internal void ShowNotificationOreo(Context context, string text, string info, bool sound, int id, int icon, PendingIntent _intent, Bitmap _largeicon, IrasProject _proj, bool _isfire, bool _isPush = false, bool _download = false)
        {
            //Create Notification Channel if its not created already
            PendingIntent resultPendingIntent = null;
            string channelid = "Allgemein";
            string origname = "";
            origname = "IRAS basic²";
            // The default channel's name is origname alone; every other variant appends its id or
            // sound file name in brackets.
            NotificationChannel channel = new NotificationChannel(channelid, origname, NotificationImportance.High);
            if (sound)
            {
                if ((_proj != null && _proj.UserSettings.DINFeuerSound) & _isfire)
                {
                    channelid = "DINFeuerTon";
                    channel = new NotificationChannel(channelid, origname + " (" + channelid + ")", NotificationImportance.High);
                    Android.Net.Uri uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + XamarinTest.Droid.Resource.Raw.FireAlarmDINsound);
                    Systemtools.ConsoleWriteLine("play " + uri.ToString());
                    channel.SetSound(
                    uri, new AudioAttributes
                    .Builder()
                    .SetContentType(AudioContentType.Sonification)
                    .SetUsage(AudioUsageKind.Notification)
                    .Build());
                }
                else if (_proj != null && File.Exists(IrasBasicApp.SoundDirectory + _proj.UserSettings.NotificationSound) && _isPush)
                {
                    // The custom file name doubles as channel id, so each distinct sound file gets
                    // its own channel.
                    channelid = _proj.UserSettings.NotificationSound;
                    channel = new NotificationChannel(channelid, origname + " (" + _proj.UserSettings.NotificationSound + ")", NotificationImportance.High);
                    Android.Net.Uri uri = Android.Net.Uri.Parse("file:///" + IrasBasicApp.SoundDirectory + "/" + _proj.UserSettings.NotificationSound);
                    Systemtools.ConsoleWriteLine("play " + uri.ToString());
                    channel.SetSound(uri,
                    new AudioAttributes
                            .Builder()
                            .SetContentType(AudioContentType.Sonification)
                            .SetUsage(AudioUsageKind.Notification)
                            .Build());
                }
                else
                {
                    Android.Net.Uri uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + XamarinTest.Droid.Resource.Raw.notification);
                    if (_proj?.UserSettings.NotificationSound == "FeuerDIN")
                    {
                        channelid = "DINFeuerTon";
                        channel = new NotificationChannel(channelid, origname + " (" + channelid + ")", NotificationImportance.High);
                        uri = Android.Net.Uri.Parse("android.resource://" + Android.App.Application.Context.PackageName + "/" + XamarinTest.Droid.Resource.Raw.FireAlarmDINsound);
                    }
                    Systemtools.ConsoleWriteLine("play " + uri.ToString());
                    channel.SetSound(uri,
                    new AudioAttributes
                            .Builder()
                            .SetContentType(AudioContentType.Sonification)
                            .SetUsage(AudioUsageKind.Notification)
                            .Build());
                }
                channel.SetVibrationPattern(new long[] { 0, 250, 30, 90 });
            }
            else
            {
                channelid = "NoSound";
                channel = new NotificationChannel(channelid, origname + " (" + channelid + ")", NotificationImportance.High);
                // SetSound(null, null) makes the channel silent, so the system default sound is
                // not played either.
                channel.SetSound(null, null);
            }
            // Public visibility shows the full notification content on the lock screen.
            channel.LockscreenVisibility = NotificationVisibility.Public;
            //Create the notification
            if (id == NOTIFICATION_EVENT && _proj != null)
            {
                resultPendingIntent = PendingIntent.GetActivity(context, id + _proj.NotificationID, CreateMainIntent(context, _proj.UniqueUrl, _proj.UserSettings.UniqueID, _download ? "+" : null), PendingIntentFlags.Immutable);
            }
            else
            {
                resultPendingIntent = PendingIntent.GetActivity(context, 0, CreateMainIntent(context, null), PendingIntentFlags.Immutable);
            }
            // channel.Id always equals channelid, because every branch that changes channelid also
            // builds a new channel from it.
            Android.App.Notification.Builder builder = new Android.App.Notification.Builder(context, channel.Id)
                .SetAutoCancel(true)
                .SetContentIntent(_intent ?? resultPendingIntent)
                .SetContentTitle(text);
            if (_largeicon != null && Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
            {
                builder.SetStyle(new Android.App.Notification.BigPictureStyle().BigPicture(_largeicon)
                    .SetSummaryText(info));
            }
            else
            {
                builder.SetContentText(info);
                if (Build.VERSION.SdkInt >= BuildVersionCodes.JellyBeanMr1)
                {
                    var bigtext = new Android.App.Notification.BigTextStyle();
                    bigtext.BigText(info);
                    bigtext.SetSummaryText(AppName);
                    builder.SetStyle(bigtext);
                }
            }
            builder.SetSubText("");
            builder.SetSmallIcon(icon);
            builder.SetChannelId(channelid);
            var notificationManager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            // Creating a channel whose id already exists leaves its sound and vibration unchanged;
            // it runs before Notify so the channel exists when the notification is posted.
            notificationManager.CreateNotificationChannel(channel);
            NotificationManager manager = (NotificationManager)context.GetSystemService(Context.NotificationService);
            var notification = builder.Build();
            if (id == NOTIFICATION_EVENT && _proj != null)
            {
                id += _proj.NotificationID;
            }
            manager.Notify(id, notification);

        }
    }
}
