/*
 * Hosts the Xamarin.Forms app as the launcher activity and links it to Android services. OnCreate
 * stores the singleton instance, hooks unhandled exceptions, computes the screen size in
 * density-independent units, picks the UI language, starts Forms, and sends the launch intent
 * through OnNewIntent. Storage and boot permission requests are returned to callers as
 * TaskCompletionSource objects, which OnRequestPermissionsResult completes. Unhandled errors are
 * reported to App Center and offered as an email before the activity finishes. OnResume marks the
 * app as in the foreground and starts IrasBackgroundService when it is not already running.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;

using Android;
using Android.App;
using Android.App.Job;
using Android.Content;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using Android.Telephony;
using AndroidX.Core.App;
using AndroidX.Core.Content;
using Firebase.Iid;
using ZenteRen;
using ZenteRen.BackgroundService;
using ZenteRen.IrasBasicCommon;
using ZenteRen.IrasBasicCommon.Utility;

using SQLite;
using Xamarin.Forms;

namespace XamarinTest.Droid
{
    /// <summary>
    /// Handling ScreenSize and Orientation changes keeps Android from recreating the activity on
    /// rotation, so OnCreate and its one-time setup run once per activity instance.
    /// </summary>
    [Activity(Label = "IRAS basic²", Icon = "@drawable/iras_basic2_logo", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation, Theme = "@style/MainTheme")]
    public class MainActivity : Xamarin.Forms.Platform.Android.FormsAppCompatActivity, ZenteRen.Utility.IDownloadRequest
    {
        /// <summary>
        /// Created and started on the first TimeStampLog call, so logged times count from the first
        /// log point, which is the start of OnCreate.
        /// </summary>
        private Stopwatch m_sw = null;
        public void TimeStampLog(String _where)
        {
            if (m_sw == null)
            {
                m_sw = new Stopwatch();
                m_sw.Start();
            }
            Systemtools.ConsoleWriteLine("TimeLog (" + _where + "):" + m_sw.Elapsed.ToString());
        }
        /// <summary>
        /// Stays null until OnCreate runs; the permission helpers and KillAll reach the activity
        /// through it.
        /// </summary>
        private static MainActivity m_instance;

        public static MainActivity Instance
        {
            get { return m_instance; }
        }

        protected override void OnCreate(Bundle bundle)
        {
            // Assigned first so that code reached later in OnCreate, such as LoadApplication, can
            // already use Instance.
            m_instance = this;
            TimeStampLog("Start OnCreate");
            Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;

            // Set before base.OnCreate so the Forms activity has these layouts when it builds its
            // tab bar and toolbar.
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.TabLayoutResource = Resource.Layout.Tabbar;
            Xamarin.Forms.Platform.Android.FormsAppCompatActivity.ToolbarResource = Resource.Layout.Toolbar;

             // Dividing pixels by density gives dp: a 1080 px wide screen at density 2.625 gives
             // about 411.4.
             App.DisplayScreenWidth = (double)Resources.DisplayMetrics.WidthPixels / (double)Resources.DisplayMetrics.Density;
             App.DisplayScreenHeight = (double)Resources.DisplayMetrics.HeightPixels / (double)Resources.DisplayMetrics.Density;
            App.DisplayScaleFactor = this.Resources.DisplayMetrics.Density;

            // A builder with no checks enabled builds a VM policy that detects nothing, and
            // setting it replaces the process's current VM policy.
            StrictMode.VmPolicy.Builder builder = new StrictMode.VmPolicy.Builder();
            StrictMode.SetVmPolicy(builder.Build());

            base.OnCreate(bundle);
            Microsoft.AppCenter.AppCenter.Start("<APP_CENTER_APP_SECRET>", typeof(Microsoft.AppCenter.Analytics.Analytics), typeof(Microsoft.AppCenter.Crashes.Crashes));


            Rg.Plugins.Popup.Popup.Init(this, bundle);

#pragma warning disable CS0618 // Type or member is obsolete

            // Read through the obsolete FirebaseInstanceId API, which is why the warning is
            // suppressed around it. PushToken holds whatever value the API returns at this moment.
            ZenteRen.Iras.Instance.PushToken = FirebaseInstanceId.Instance.Token;
#pragma warning restore CS0618 // Type or member is obsolete

            // "Auto" and any unrecognized setting follow the system locale: a locale language of
            // "de" gives DE, while "fr" gives EN.
            switch (Settings.Sprache)
            {
                case "Deutsch":
                    ZenteRen.Txt.CurrentLanguage = "DE";
                    break;
                case "English":
                    ZenteRen.Txt.CurrentLanguage = "EN";
                    break;
                case "Auto":
                default:
                    if (Android.Content.Res.Resources.System.Configuration.Locale.Language.ToLower() == "de")
                    {
                        ZenteRen.Txt.CurrentLanguage = "DE";
                    }
                    else
                    {
                        ZenteRen.Txt.CurrentLanguage = "EN";
                    }
                    break;
            }
            // Forms must be initialized before LoadApplication creates the App.
            Xamarin.Forms.Forms.Init(this, bundle);
            FFImageLoading.Forms.Droid.CachedImageRenderer.Init(true);
            LoadApplication(new App());
            ZenteRen.Utility.SYLELIADownloadManager.Init(this);
            // A notification tap that starts the app carries the same extras as one that reaches
            // the running app.
            if (Intent != null)
            {
                OnNewIntent(Intent);
            }
            TimeStampLog("Ende OnCreate");
        }
        protected override void OnSaveInstanceState(Android.OS.Bundle outState)
        {
            base.OnSaveInstanceState(outState);
        }
        /// <summary>
        /// Handles the "Project" extra, a string list whose second entry is a project's unique ID.
        /// Any exception in here, such as a list with fewer than two entries, is swallowed by the
        /// empty catch.
        /// </summary>
        protected override void OnNewIntent(Android.Content.Intent intent)
        {
            base.OnNewIntent(intent);
            Bundle extras = intent.Extras;

            try
            {
                if (extras != null && extras.ContainsKey("Project"))
                {
                    List<string> parameters = extras.GetStringArrayList("Project").ToList(); //Oh.. this turns a Java.Util.ArrayList into a C# List<string>
                     IrasProject proj = Iras.Instance.GetProjectByUniqueID(parameters[1]);
                    // Both null and IrasProject.Empty mean the ID did not resolve, and then
                    // nothing changes.
                    if (proj != null && proj != IrasProject.Empty)
                    {
                        // With the null-conditional call, the selection is skipped when the main
                        // page does not exist yet, but the push flag below is still set.
                        IRASMainPage.Instance?.SelectedProjectChanged(proj);
                        Iras.Instance.boWasPushReceived = true;
                    }
                }
                if (extras != null && extras.ContainsKey("Download"))
                {
                    List<string> paramet = extras.GetStringArrayList("Download").ToList(); //Oh.. this turns a Java.Util.ArrayList into a C# List<string>
                }
                if (extras != null && extras.ContainsKey("Downloadbool"))
                {
                    bool b = extras.GetBoolean("Downloadbool");
                }
                if (extras != null && extras.ContainsKey("Downloadint"))
                {
                    int b = extras.GetInt("Downloadint");
                }
            }
            catch
            {
            }
        }
        /// <summary>
        /// The download itself has already posted its notification and offered the share
        /// chooser; the finished file is only logged here.
        /// </summary>
        public void DownloadFinished(ZenteRen.Utility.Download dl)
        {
            Systemtools.ConsoleWriteLine("Download finished: " + dl.Exportname + " (" + dl.MimeType + ")");
        }

        /// <summary>
        /// Request codes 0 and 1 tell OnRequestPermissionsResult which of these two arrays a result
        /// belongs to.
        /// </summary>
        readonly string[] PermissionsStorage =
           {
                  Manifest.Permission.WriteExternalStorage,
                  Manifest.Permission.ReadExternalStorage
            };
        readonly string[] PermissionBootCompleted =
           {
                 Manifest.Permission.ReceiveBootCompleted};

        /// <summary>
        /// A new request replaces the field, so only the most recent task of each kind receives the
        /// result.
        /// </summary>
        TaskCompletionSource<bool> m_tcsstorage;
        TaskCompletionSource<bool> m_tcsboot;
        const int RequestStorageId = 0;
        const int BootCompletedId = 1;
        /// <summary>
        /// Runs Iras.Instance.DoWork every 500 ms until it throws. Because the method is async
        /// void, the rethrown exception goes to the synchronization context after being tracked and
        /// reported.
        /// </summary>
        async void StartPollTaskAsync()
        {
            try
            {
                for (; ; )
                {
                    // Handle the timer logic here 
                    Iras.Instance.DoWork();

                    await Task.Delay(500); // For 0.5 seconds.
                }
            }

            catch (Exception e)
            {
                Microsoft.AppCenter.Crashes.Crashes.TrackError(e);
                UnhandledException(e, true);
                throw;
            }
        }



        /// <summary>
        /// The caller awaits the returned source's Task, which OnRequestPermissionsResult completes
        /// with true or false.
        /// </summary>
        public TaskCompletionSource<bool> createPermissionRequestStorage()
        {
            m_tcsstorage = new TaskCompletionSource<bool>();
            Instance.RequestPermissions(PermissionsStorage, RequestStorageId);
            return m_tcsstorage;
        }
        public TaskCompletionSource<bool> createPermissionRequestBoot()
        {
            m_tcsboot = new TaskCompletionSource<bool>();
            Instance.RequestPermissions(PermissionBootCompleted, BootCompletedId);
            return m_tcsboot;
        }
        /// <summary>
        /// Only grantResults[0] is checked, so for the storage request the result reflects
        /// WriteExternalStorage alone. TrySetResult keeps a repeated callback from throwing on an
        /// already completed task.
        /// </summary>
        public override void OnRequestPermissionsResult(int requestCode, String[] permissions, global::Android.Content.PM.Permission[] grantResults)
        {
            switch (requestCode)
            {
                case RequestStorageId:
                    {
                        if (m_tcsstorage == null)
                            break;

                        if (grantResults.Length > 0 && grantResults[0] == global::Android.Content.PM.Permission.Granted)
                        {
                            m_tcsstorage.TrySetResult(true);
                        }
                        else
                        {
                            m_tcsstorage.TrySetResult(false);
                        }
                    }
                    break;
                case BootCompletedId:
                    {
                        if (m_tcsboot == null)
                            break;

                        if (grantResults.Length > 0 && grantResults[0] == global::Android.Content.PM.Permission.Granted)
                        {
                            m_tcsboot.TrySetResult(true);
                        }
                        else
                        {
                            m_tcsboot.TrySetResult(false);
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Tracks the exception, then calls UnhandledException with reported set to true so it is
        /// not tracked twice. It then rethrows every exception except ObjectDisposedException,
        /// which ends here after being reported.
        /// </summary>
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            if (e != null && e.Exception != null)
            {
                Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 1");

                Microsoft.AppCenter.Crashes.Crashes.TrackError(e.Exception);
                Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 2");
                UnhandledException(e.Exception, true);
                Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 3");
                Systemtools.ConsoleWriteLine(e.Exception.ToString());
                if (!(e.Exception is ObjectDisposedException))
                {
                   throw e.Exception;
                }
            }
            else
            {
                Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser e oder ex null");
            }
        }
        /// <summary>
        /// Builds an ACTION_SEND email in message/rfc822 format and shows it in a chooser titled
        /// with a localized text. It then finishes the activity and tracks the error in App Center
        /// only when the caller has not already done so.
        /// </summary>
        public void UnhandledException(Exception _ex, bool _reported=false)
        {
            Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 1a");
            var email = new Intent(Android.Content.Intent.ActionSend);
            Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 1b");
            email.PutExtra(Android.Content.Intent.ExtraEmail, new string[] { "crashreport@vendor.example" });
            Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 1c");
            email.PutExtra(Android.Content.Intent.ExtraSubject, "IRAS Debuginformation (" + _ex.Message + ")");
            Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 1d");
            // The body is the local time, two spaces, the package version name, a newline, the
            // exception message, a newline and the stack trace.
            email.PutExtra(Android.Content.Intent.ExtraText, DateTime.Now.ToString() + "  " + this.PackageManager.GetPackageInfo(this.PackageName, 0).VersionName + '\n' + _ex.Message + '\n' + _ex.StackTrace);
            email.SetType("message/rfc822");
            Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 1e");
            StartActivity(Android.Content.Intent.CreateChooser(email, Txt.Get(Text.IrasBasicDebugInfo)));
            Systemtools.ConsoleWriteLine(_ex.Message);
            Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 1f");
            Finish();
            Systemtools.ConsoleWriteLine("AndroidEnvironment_UnhandledExceptionRaiser 1g");
            if (!_reported)
                Microsoft.AppCenter.Crashes.Crashes.TrackError(_ex);
        }

        /// <summary>
        /// Finishes the activity and then, 2.5 seconds later on a pool thread, cancels
        /// notifications. It reads MainActivity.Instance again at that point, which still refers to
        /// the finished activity unless a newer OnCreate has replaced it.
        /// </summary>
        public static async void KillAll()
        {
            if (m_instance != null)
            {
                m_instance.Finish();

                await Task.Run(async () =>
                {
                    await Task.Delay(2500);

                    var notificationManager = (NotificationManager)MainActivity.Instance.ApplicationContext.GetSystemService(Context.NotificationService);
                    notificationManager.Cancel(IrasBasicApp.NOTIFICATION_BACKGROUND_SERVICE);
                    notificationManager.Cancel(1001);
                    // Runs after the two specific cancels and removes every notification this app
                    // has still posted.
                    notificationManager.CancelAll();
                });
            }
        }

        /// <summary>
        /// Systemtools.AppInForeground follows the pause and resume cycle, so it is false while the
        /// activity is not visible.
        /// </summary>
        protected override void OnPause()
        {
            base.OnPause();
            Systemtools.AppInForeground = false;
        }

        protected override void OnResume()
        {
            base.OnResume();
            Systemtools.AppInForeground = true;
            isBackgroundServiceActive();
            {
                if (!isBackgroundServiceActive())
                {
                    try
                    {
                        // Lower importance values mean more important, so <= Foreground accepts
                        // only a first-listed process that is in the foreground.
                        var runningAppProcessInfoList = (GetSystemService(ActivityService) as ActivityManager)?.RunningAppProcesses.ToList();

                        // This covers a missing ActivityManager. An empty process list throws at
                        // index 0, which the empty catch absorbs.
                        if (runningAppProcessInfoList != null)
                        {
                            if (runningAppProcessInfoList[0].Importance <= Importance.Foreground)
                            {
                                // From Android 8 (O) on, the service is started with
                                // StartForegroundService; older versions use StartService.
                                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                                {
                                    StartForegroundService(new Intent(this, typeof(IrasBackgroundService)));
                                }
                                else
                                {
                                    StartService(new Intent(this, typeof(IrasBackgroundService)));
                                }
                            }
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Compares the canonical Java class name of each running service with the name of
        /// IrasBackgroundService.
        /// </summary>
        private bool isBackgroundServiceActive()
        {
            var runningServices = GetRunningServices();
            var serviceName = Java.Lang.Class.FromType(typeof(IrasBackgroundService)).CanonicalName;

            return runningServices.Count(x => x == serviceName) > 0;
        }

        /// <summary>
        /// int.MaxValue asks for every running service the system will report. From Android 8 on,
        /// this list contains only the caller's own services.
        /// </summary>
        private IEnumerable<string> GetRunningServices()
        {
            return ((ActivityManager)GetSystemService(ActivityService))
                   .GetRunningServices(int.MaxValue)
                   .Select(service => service.Service.ClassName)
                   .ToList();
        }
    }
}
