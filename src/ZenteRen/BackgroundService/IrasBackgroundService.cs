/*
 * Runs a sticky Android service that keeps the app's project work going in the background. The
 * first OnStartCommand, guarded by the static _serviceRunning flag, hooks the unhandled-exception
 * handlers, initialises the database and logging, and moves the service into the foreground with a
 * notification. It then stores the push token, starts the KeepAliveThread loop, and posts a
 * notification when no project is set up. Later start commands only recreate the directories and
 * refresh the stored context. KeepAliveThread calls Iras.Instance.DoWork about every half second
 * until OnDestroy clears the flag, and waits longer in the background when no project needs
 * polling. Unhandled exceptions are sent to App Center and offered to the user as a prefilled
 * debug email.
 */
using Android.App;
using Android.Content;
using Android.OS;
using XamarinTest;
using Android.Content.PM;
using ZenteRen;
using System;
using System.Linq;
using AndroidX.Core.App;
using Firebase.Iid;
using System.Threading.Tasks;
using System.Threading;
using Microsoft.AppCenter.Crashes;
using ZenteRen.IrasBasicCommon.Utility;

namespace ZenteRen.BackgroundService
{
    [Service]
    [IntentFilter(new string[] { "sylelia.iras.basic.service.x" })]
    public class IrasBackgroundService : Service , IIrasApiNewEventsReceivedConsumer
    {
        // Replaced with a new binder on each OnBind.
        IrasBackgroundServiceBinder _binder;       
        // Static, so it outlives single OnStartCommand calls. It lets the one-time setup run only
        // while it is false, and keeps the loop going until OnDestroy sets it back to false.
        private static bool _serviceRunning = false;
        // Raised by each KeepAliveThread start. Each loop keeps the value it got, and an older
        // loop stops at its next check once a newer one has started.
        private static int _loopGeneration = 0;

        // Set to the application context on every start command. createDebugInfoIntent starts its
        // chooser from this context.
        private static Context m_servicecontext;
        public static Context ServiceContext { get { return m_servicecontext; } }

        // Every path returns Sticky, which asks Android to recreate the service after the system
        // kills it.
        public override StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            Systemtools.ConsoleWriteLine("startupdebug 1");
            IrasBasicApp.Inst.CreateDirectorys();
            Systemtools.ConsoleWriteLine("startupdebug 2");
            m_servicecontext = ApplicationContext.ApplicationContext;
            Systemtools.ConsoleWriteLine("startupdebug 3");
            if (!_serviceRunning)
            {
                
                Systemtools.ConsoleWriteLine("startupdebug 4");
                Log.Write(LogCategory.Launch,"!!IrasBackgroundService gestartet!!");
                // Registered inside the guard so repeated start commands do not add the same
                // handlers again.
                Android.Runtime.AndroidEnvironment.UnhandledExceptionRaiser += AndroidEnvironment_UnhandledExceptionRaiser;                
                AppDomain.CurrentDomain.UnhandledException += CurrentDomain_UnhandledException;                

                ZenteRen.Db.Database.InitDB();
                Iras.Instance.Debug = Settings.Debug;
                Log.EnableLocalLog(LogFileSettings.LOG_FILE_PATH, Settings.Debug);

                // Runs before _serviceRunning is set. If it throws, the flag stays false and a
                // later start command runs the whole setup again.
                StartServiceInForeground();
                _serviceRunning = true;

                // The current token is read once here and kept on Iras.Instance.
                Iras.Instance.PushToken = FirebaseInstanceId.Instance.Token;
                                
                // This async void method runs synchronously up to its first await, which may come
                // after one DoWork call. It then returns here, and the rest of the loop continues
                // as awaited continuations.
                KeepAliveThread();

                var projekte = Iras.Instance.GetProjects();
                bool hasProject = false;
                // One non-empty project is enough for hasProject. Every project, empty or not, has
                // its forced logout reset.
                foreach (var p in  projekte)
                {
                    if (!p.IsEmpty) { hasProject = true; }
                    p.Api.ResetForcedLogout();
                }

                Systemtools.ConsoleWriteLine("startupdebug 5");
                if (!hasProject)
                {
                    // Shown under NOTIFICATION_EMPTY_PROJS only when all projects are empty or
                    // there are none.
                    IrasBasicApp.Inst.ShowNotification(ApplicationContext.ApplicationContext, Txt.Get(Text.NotificationKeineProjekte), Txt.Get(Text.NotificationBitteLegenSieProjekteAn) , true , IrasBasicApp.NOTIFICATION_EMPTY_PROJS, IrasBasicApp.getAppIcon(), null, null, false);
                }
            }

            return StartCommandResult.Sticky;
        }

        // Returns true only when Google Play services report Success for this service's context.
        public bool IsPlayServicesAvailable()
        {
            int resultCode = Android.Gms.Common.GoogleApiAvailability.Instance.IsGooglePlayServicesAvailable(this);
            if (resultCode != Android.Gms.Common.ConnectionResult.Success)
            {
                Android.Gms.Common.GoogleApiAvailability.Instance.IsUserResolvableError(resultCode);
                return false;
            }
            return true;
        }
                
        private void CurrentDomain_UnhandledException(object sender, UnhandledExceptionEventArgs e)
        {            
            // Both exception hooks end in createDebugInfoIntent, each with its own catcher label
            // so the report shows which hook fired.
            createDebugInfoIntent((Exception)e.ExceptionObject, "CurrentDomain_UnhandledException");
        }
        
        private void AndroidEnvironment_UnhandledExceptionRaiser(object sender, Android.Runtime.RaiseThrowableEventArgs e)
        {
            createDebugInfoIntent(e.Exception, "AndroidEnvironment_UnhandledExceptionRaiser");
        }

        // Each pass first checks whether the app is in the background and no project has
        // AllwaysPolling set or needs polling; in that case it waits 15 s. Then, unless a newer
        // loop has started, it runs DoWork and waits 500 ms. For example, a foreground pass takes
        // DoWork plus 0.5 s, and an idle background pass takes DoWork plus about 15.5 s. deb holds
        // the last step reached and is added to the error report.
        private async void KeepAliveThread()
        {
            if (Thread.CurrentThread.Name == null)
            {
                Thread.CurrentThread.Name = "Service Thread";
            }


            int deb = 0;
            int generation = ++_loopGeneration;
            try
            {
                #region
                while (_serviceRunning && generation == _loopGeneration)
                {                    
                    deb = 4;
                    if (!Systemtools.AppInForeground)
                    {
                        // A count of zero means no project needs fast cycles while the app is in
                        // the background, so the pass slows down.
                        if (Iras.Instance.GetProjects().Where(x => (x.UserSettings.AllwaysPolling) || (x.NeedsPolling())).Count() == 0)
                        {
                            try
                            {
                                deb = 17;
                                await Task.Delay(15000);
                            }
                            catch { }
                        }                        
                    }


                    deb = 15;
                    // Checked again after the long wait, because a newer loop may have started
                    // during those 15 seconds and should then be the only one calling DoWork.
                    if (generation != _loopGeneration) { break; }
                    Iras.Instance.DoWork();
                    deb = 16;

                    try
                    {
                        deb = 17;
                        await Task.Delay(500);
                    }
                    catch { }                    
                }                
                #endregion
            }
            catch (Exception e)
            {
                // An exception thrown in the loop ends this loop. It is reported with the catcher
                // text "KeepAliveThread " plus the last deb value, for example "KeepAliveThread
                // 15" when DoWork threw.
                createDebugInfoIntent(e, "KeepAliveThread " + deb);
            }
        }        
                
        #region Service Icon im Foreground

        // Sends the exception to App Center, then builds a mail send intent. The subject carries
        // the exception message. The body holds the current time, the app's version name, the
        // catcher label, the stack trace, and one level of inner exception. Intent and chooser get
        // NewTask because they are started from the service context, not from an activity.
        private void createDebugInfoIntent(Exception e, string _catcher)
        {
            Intent intent = new Intent(Intent.ActionSend);
            Microsoft.AppCenter.Crashes.Crashes.TrackError(e);            
            intent.PutExtra(Intent.ExtraEmail, new[] { "debug-reports@support.example" });
            intent.PutExtra(Intent.ExtraSubject, "IRAS Debuginformation (" + e.Message + ")");
            string txt = string.Empty;

            txt = e.Message + "\n" + _catcher + "\n\n" + e.StackTrace;
            if (e.InnerException != null) { txt += "\n\nInner Exception\n\n"; txt += e.InnerException.Message + "\n" + e.InnerException.StackTrace; }

            intent.PutExtra(Intent.ExtraText, DateTime.Now.ToString() + "  " + PackageManager.GetPackageInfo(PackageName, 0).VersionName + "\n" + txt);
            intent.SetType("message/rfc822");
            intent.AddFlags(ActivityFlags.NewTask);
            var cintent = Intent.CreateChooser(intent, Txt.Get(Text.IrasBasicServiceDebugInfo));
            cintent.AddFlags(ActivityFlags.NewTask);
            ServiceContext.StartActivity(cintent);
        }

        private string getTickerText()
        {
            return Txt.Get(Text.NotificationIrasIstAktiviert_iras);
        }

        private string getContentTitle()
        {
            return Txt.Get(Text.NotificationIrasLaeuftImHintergrund_iras);
        }
        private string getContentText()
        {
            return Txt.Get(Text.NotificationDeaktivierenSieIrasImEinstMenu_iras);
        }


        // Sets Txt.CurrentLanguage before any notification text is read. Deutsch gives DE, English
        // gives EN, and Auto or any other value follows the system locale (de gives DE, anything
        // else EN). From Android O on, a notification channel with high importance is created
        // before building; older versions use NotificationCompat without a channel.
        void StartServiceInForeground()
        {
            string NOTIFICATION_CHANNEL_ID = "IRAS basic² BackgroundService";

            switch (XamarinTest.Settings.Sprache)
            {
                case "Deutsch": Txt.CurrentLanguage = "DE"; break;
                case "English": Txt.CurrentLanguage = "EN"; break;
                case "Auto":
                default:
                    {
                        if (Android.Content.Res.Resources.System.Configuration.Locale.Language.ToLower() == "de")
                        {
                            Txt.CurrentLanguage = "DE";
                        }
                        else
                        {
                            Txt.CurrentLanguage = "EN";
                        }
                    }
                    break;
            }

            // Tapping the notification opens the main intent. Immutable means the receiver cannot
            // fill in or change the wrapped intent.
            var pendingIntent = PendingIntent.GetActivity(ApplicationContext.ApplicationContext, 0, IrasBasicApp.Inst.CreateMainIntent(ApplicationContext.ApplicationContext , null , null ,null), PendingIntentFlags.Immutable);

            
            Notification notification;
            if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
            {                
                var chan = new NotificationChannel(NOTIFICATION_CHANNEL_ID, "Background Service", NotificationImportance.High) { LockscreenVisibility = NotificationVisibility.Public };
                NotificationManager notificationManager = (NotificationManager)this.ApplicationContext.GetSystemService(NotificationService);
                notificationManager.CreateNotificationChannel(chan);

                var notificationBuilder = new Notification.Builder(this, chan.Id);
                notificationBuilder.SetOngoing(true);
                notificationBuilder.SetSmallIcon(IrasBasicApp.getAppIcon());
                notificationBuilder.SetTicker(getTickerText());
                notificationBuilder.SetContentTitle(getContentTitle());
                // In this branch the content text is set only when it is not empty.
                if (getContentText() != "") { notificationBuilder.SetContentText(getContentText()); }
                notificationBuilder.SetContentIntent(pendingIntent);
                notificationBuilder.SetChannelId(NOTIFICATION_CHANNEL_ID);

                notification = notificationBuilder.Build();
            }
            else
            {
                // Pre-O path: no channel exists, so the builder is created from the context alone.
                NotificationCompat.Builder builder = new NotificationCompat.Builder(this);
                builder.SetOngoing(true);
                builder.SetSmallIcon(IrasBasicApp.getAppIcon());
                builder.SetTicker(getTickerText());
                builder.SetContentTitle(getContentTitle());
                builder.SetContentText(getContentText());
                builder.SetContentIntent(pendingIntent);                
                notification = builder.Build();
            }            

            // NOTIFICATION_BACKGROUND_SERVICE (1000) is this service's notification id, the one
            // MainActivity.KillAll cancels; a notification shown with the same id would replace
            // it.
            StartForeground(IrasBasicApp.NOTIFICATION_BACKGROUND_SERVICE, notification);            
        }
        #endregion

        

        public override void OnDestroy()
        {
            base.OnDestroy();
            // Clearing the flag stops the loop at its next check and lets a later start command
            // run the full setup again.
            _serviceRunning = false;
            Systemtools.ConsoleWriteLine("BackgroundService BackgroundService stopped");
        }

        

        public override IBinder OnBind(Intent intent)
        {
            // Each bind returns a new binder that points at this service instance.
            _binder = new IrasBackgroundServiceBinder(this);
            return _binder;
        }

        #region Interface Implementierung - IIrasApiNewEventsReceivedConsumer
        // Events arrive here through the consumer interface, but the service does nothing with
        // them.
        void IIrasApiNewEventsReceivedConsumer.NewEventsReceived(EventUpdateEventArgs e)
        {
        }
        #endregion
    }


    /// <summary>
    /// Hands clients that bind through OnBind a direct reference to the running service.
    /// </summary>
    internal class IrasBackgroundServiceBinder : Binder
    {
        IrasBackgroundService service;
        public IrasBackgroundServiceBinder(IrasBackgroundService service)
        {
            this.service = service;
        }
        public IrasBackgroundService GetDemoService()
        {
            return service;
        }
    }
}
