// Stand-in for the Android system itself: what the OS does for the app and no more. Boots from
// the app's manifest (package, version, permissions), owns the one main thread, keeps the
// activity stack, the running services, the pending intents, the posted notifications and the
// granted permissions, and delivers intents, broadcasts and permission answers. What the device
// shows or does is printed through DeviceOutput, one line each with a prefix.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;
using Android.App;
using Android.Content;
using Android.Content.PM;

namespace StandIn
{
    public sealed class AndroidDevice
    {
        private static readonly XNamespace s_android = "http://schemas.android.com/apk/res/android";
        /// <summary>The permissions the user must grant at run time (the others come with the install).</summary>
        private static readonly string[] s_dangerous = { Android.Manifest.Permission.ReadExternalStorage, Android.Manifest.Permission.WriteExternalStorage };

        private readonly List<Activity> m_activities = new List<Activity>();
        private readonly Dictionary<Type, Service> m_services = new Dictionary<Type, Service>();
        private readonly List<PendingIntent> m_pendingIntents = new List<PendingIntent>();
        private int m_startId;

        /// <summary>The booted device; every Context made while it runs belongs to it.</summary>
        public static AndroidDevice Current { get; private set; }

        public string PackageName { get; private set; }
        public string VersionName { get; private set; }
        public int VersionCode { get; private set; }
        /// <summary>The permissions the manifest asks for; requests for these are granted.</summary>
        public IReadOnlyList<string> Permissions { get; private set; }

        public string DataDir { get; private set; }
        /// <summary>Stands for /storage/emulated/0.</summary>
        public string ExternalStorage => Path.Combine(DataDir, "external");

        public int WidthPixels { get; private set; }
        public int HeightPixels { get; private set; }
        public float Density { get; private set; }
        /// <summary>"Tablet" or "Phone".</summary>
        public string Idiom { get; private set; }
        /// <summary>The system locale's language, e.g. "de".</summary>
        public string Language { get; private set; }
        public int SdkInt => 30;

        public MainLooper Looper { get; private set; }
        public IReadOnlyList<Assembly> AppAssemblies { get; private set; }
        public Application ApplicationContext { get; private set; }
        public NotificationManager NotificationManager { get; private set; }

        /// <summary>Raised on the main thread when the screen size or orientation changes.</summary>
        public event Action ScreenChanged;

        /// <summary>
        /// Boots a device for the app in the given assemblies: reads the manifest, makes the data
        /// folders and starts the main thread. A device booted before is shut down.
        /// </summary>
        public static AndroidDevice Boot(string dataDir, string manifestPath, int widthPixels, int heightPixels, float density, string idiom, string language, IEnumerable<Assembly> appAssemblies)
        {
            Current?.Looper.Quit();

            var device = new AndroidDevice
            {
                DataDir = Path.GetFullPath(dataDir),
                WidthPixels = widthPixels,
                HeightPixels = heightPixels,
                Density = density,
                Idiom = idiom,
                Language = language,
                AppAssemblies = appAssemblies.ToList(),
            };
            XElement manifest = XDocument.Load(manifestPath).Root;
            device.PackageName = (string)manifest.Attribute("package");
            device.VersionName = (string)manifest.Attribute(s_android + "versionName");
            device.VersionCode = (int)manifest.Attribute(s_android + "versionCode");
            device.Permissions = manifest.Elements("uses-permission").Select(x => (string)x.Attribute(s_android + "name")).ToList();

            Directory.CreateDirectory(device.ExternalStorage);
            DeviceOutput.DataDir = device.DataDir;
            Current = device;
            device.Looper = new MainLooper();
            device.Looper.UnhandledException = device.Crash;
            device.Looper.Run(() =>
            {
                device.ApplicationContext = new Application();
                device.NotificationManager = new NotificationManager();
            });
            return device;
        }

        #region Activities

        public IReadOnlyList<Activity> Activities => m_activities.ToList();

        public Activity TopActivity => m_activities.LastOrDefault();

        /// <summary>True while the top activity is resumed (the user sees the app).</summary>
        public bool InForeground => TopActivity?.IsResumedInternal == true;

        /// <summary>The activity with MainLauncher = true.</summary>
        public Type FindLauncherActivity()
        {
            return AppTypes().First(t => t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true);
        }

        /// <summary>An app type by full or simple name.</summary>
        public Type FindType(string name)
        {
            return AppTypes().FirstOrDefault(t => t.FullName == name) ?? AppTypes().First(t => t.Name == name);
        }

        /// <summary>
        /// Starts the activity as the launcher does (ActionMain, CategoryLauncher): creates it,
        /// calls OnCreate(null) and OnResume(). Call on the main thread.
        /// </summary>
        public Activity Launch(Type activityType)
        {
            var intent = new Intent(ApplicationContext, activityType);
            intent.SetAction(Intent.ActionMain);
            intent.AddCategory(Intent.CategoryLauncher);
            return CreateActivity(activityType, intent);
        }

        /// <summary>What Context.StartActivity asks for; done on the main thread, as Android does it later.</summary>
        internal void StartActivity(Intent intent)
        {
            Looper.Post(() => DeliverActivityIntent(intent));
        }

        private void DeliverActivityIntent(Intent intent)
        {
            if (intent.Action == Intent.ActionChooser)
            {
                var target = (Intent)intent.Extras.Get(Intent.ExtraIntent);
                DeviceOutput.Print("share", intent.Extras.Get(Intent.ExtraTitle) + ": " + target.Describe());
            }
            else if (intent.ComponentType != null && typeof(Activity).IsAssignableFrom(intent.ComponentType))
            {
                Activity running = m_activities.LastOrDefault(a => a.GetType() == intent.ComponentType);
                if (running != null && intent.Flags.HasFlag(ActivityFlags.ClearTop))
                {
                    while (TopActivity != running)
                        FinishActivity(TopActivity);
                }
                if (running != null && running == TopActivity && intent.Flags.HasFlag(ActivityFlags.SingleTop))
                {
                    bool wasResumed = running.IsResumedInternal;
                    if (wasResumed)
                        running.PerformPause();
                    DeviceOutput.Print("activity", running.GetType().Name + " new intent");
                    running.PerformNewIntent(intent);
                    running.PerformResume();
                }
                else
                {
                    CreateActivity(intent.ComponentType, intent);
                }
            }
            else if (intent.Action == Intent.ActionView)
            {
                DeviceOutput.Print("open", intent.Describe());
            }
            else
            {
                DeviceOutput.Print("activity", "no activity handles " + intent.Describe());
            }
        }

        private Activity CreateActivity(Type type, Intent intent)
        {
            Activity top = TopActivity;
            if (top != null && top.IsResumedInternal)
                top.PerformPause();
            var activity = (Activity)Activator.CreateInstance(type);
            activity.Intent = intent;
            m_activities.Add(activity);
            DeviceOutput.Print("activity", type.Name + " created");
            activity.PerformCreate();
            activity.PerformResume();
            return activity;
        }

        internal void FinishActivity(Activity activity)
        {
            if (!m_activities.Contains(activity))
                return;
            bool wasResumed = activity.IsResumedInternal;
            if (wasResumed)
                activity.PerformPause();
            m_activities.Remove(activity);
            DeviceOutput.Print("activity", activity.GetType().Name + " finished");
            if (wasResumed && TopActivity != null)
                TopActivity.PerformResume();
        }

        /// <summary>The user leaves the app (home): the top activity pauses. Call on the main thread.</summary>
        public void Pause()
        {
            if (TopActivity != null && TopActivity.IsResumedInternal)
                TopActivity.PerformPause();
        }

        /// <summary>The user comes back to the app: the top activity resumes. Call on the main thread.</summary>
        public void Resume()
        {
            if (TopActivity != null && !TopActivity.IsResumedInternal)
                TopActivity.PerformResume();
        }

        /// <summary>
        /// Whether the app holds the permission: a normal one when the manifest asks for it, a
        /// dangerous one (storage) once a request for it was granted. Grants are kept in the data
        /// folder, as Android keeps them across starts.
        /// </summary>
        public bool IsGranted(string permission)
        {
            return Permissions.Contains(permission) && (!s_dangerous.Contains(permission) || GrantedFile().Contains(permission));
        }

        /// <summary>
        /// Runtime permission request: the user grants what the manifest asks for; the answer
        /// comes later through OnRequestPermissionsResult.
        /// </summary>
        internal void RequestPermissions(Activity activity, string[] permissions, int requestCode)
        {
            foreach (string permission in permissions.Where(p => Permissions.Contains(p) && !IsGranted(p)))
            {
                File.AppendAllLines(Path.Combine(DataDir, "granted_permissions"), new[] { permission });
                DeviceOutput.Print("permission", permission + " granted");
            }
            Permission[] results = permissions.Select(p => IsGranted(p) ? Permission.Granted : Permission.Denied).ToArray();
            Looper.Post(() => activity.OnRequestPermissionsResult(requestCode, permissions, results));
        }

        private string[] GrantedFile()
        {
            string path = Path.Combine(DataDir, "granted_permissions");
            return File.Exists(path) ? File.ReadAllLines(path) : new string[0];
        }

        internal void SetOrientation(ScreenOrientation orientation)
        {
            bool swap = (orientation == ScreenOrientation.Landscape && HeightPixels > WidthPixels)
                || (orientation == ScreenOrientation.Portrait && WidthPixels > HeightPixels);
            if (!swap)
                return;
            (WidthPixels, HeightPixels) = (HeightPixels, WidthPixels);
            Looper.Post(() => ScreenChanged?.Invoke());
        }

        #endregion

        #region Services

        /// <summary>The started services, as ActivityManager lists them.</summary>
        public IReadOnlyList<Service> Services => m_services.Values.ToList();

        /// <summary>The service of that class: made (and OnCreate called) on first use. Call on the main thread.</summary>
        public Service GetService(Type type)
        {
            if (!m_services.TryGetValue(type, out Service service))
            {
                service = (Service)Activator.CreateInstance(type);
                m_services[type] = service;
                DeviceOutput.Print("service", type.Name + " created");
                service.OnCreate();
            }
            return service;
        }

        /// <summary>Context.StartService: OnStartCommand runs later on the main thread.</summary>
        internal ComponentName StartService(Intent intent)
        {
            Type type = intent.ComponentType;
            Looper.Post(() => GetService(type).OnStartCommand(intent, 0, ++m_startId));
            return new ComponentName(PackageName, Java.Lang.Class.FromType(type).CanonicalName);
        }

        #endregion

        #region Broadcasts

        /// <summary>
        /// Sends a broadcast with string extras; data (may be null) becomes the intent's data,
        /// e.g. "package:NAME". Returns how many receivers got it. Call on the main thread.
        /// </summary>
        public int SendBroadcast(string action, string data, IDictionary<string, string> extras)
        {
            // The user's change of the system language comes with the locale broadcast.
            if (action == Intent.ActionLocaleChanged && extras.TryGetValue("locale", out var language))
                Language = language;
            var intent = new Intent(action);
            if (data != null)
                intent.Data = Android.Net.Uri.Parse(data);
            foreach (var extra in extras)
                intent.PutExtra(extra.Key, extra.Value);
            return SendBroadcast(intent);
        }

        /// <summary>
        /// Delivers the broadcast to a new instance of every [BroadcastReceiver] whose
        /// [IntentFilter] names the action (and the data scheme, if the filter has one), highest
        /// priority first.
        /// </summary>
        internal int SendBroadcast(Intent intent)
        {
            var receivers = AppTypes()
                .Where(t => t.GetCustomAttribute<BroadcastReceiverAttribute>() != null)
                .SelectMany(t => t.GetCustomAttributes<IntentFilterAttribute>().Select(f => (type: t, filter: f)))
                .Where(r => r.filter.Actions.Contains(intent.Action)
                    && (r.filter.DataScheme == null || r.filter.DataScheme == intent.Data?.Scheme))
                .OrderByDescending(r => r.filter.Priority)
                .ToList();
            if (receivers.Count == 0)
                DeviceOutput.Print("broadcast", intent.Action + " -> no receiver");
            foreach (var r in receivers)
            {
                DeviceOutput.Print("broadcast", intent.Action + " -> " + r.type.Name);
                ((BroadcastReceiver)Activator.CreateInstance(r.type)).OnReceive(ApplicationContext, intent);
            }
            return receivers.Count;
        }

        #endregion

        #region Pending intents

        /// <summary>
        /// As on Android, an equal intent (action, data, type, class, categories; extras do not
        /// count) with the same request code gives back the PendingIntent made first, with its
        /// first extras.
        /// </summary>
        internal PendingIntent GetPendingActivity(int requestCode, Intent intent)
        {
            lock (m_pendingIntents)
            {
                PendingIntent existing = m_pendingIntents.FirstOrDefault(p => p.RequestCode == requestCode && p.Intent.FilterEquals(intent));
                if (existing != null)
                    return existing;
                var pending = new PendingIntent(requestCode, new Intent(intent));
                m_pendingIntents.Add(pending);
                return pending;
            }
        }

        #endregion

        #region Notifications

        /// <summary>The notifications in the shade, oldest first.</summary>
        public IReadOnlyList<PostedNotification> Notifications => NotificationManager.Posted;

        /// <summary>Taps the notification: sends its content intent, and removes it when it auto-cancels.</summary>
        public void OpenNotification(PostedNotification posted)
        {
            Notification notification = posted.Notification;
            if (notification.AutoCancel)
                NotificationManager.Cancel(posted.Id);
            if (notification.ContentIntent != null)
                DeliverActivityIntent(new Intent(notification.ContentIntent.Intent));
        }

        #endregion

        private IEnumerable<Type> AppTypes()
        {
            return AppAssemblies.SelectMany(a => a.GetTypes());
        }

        /// <summary>
        /// An exception the app did not catch (on the main thread, or where the host called the
        /// app): the app's UnhandledExceptionRaiser handlers see it, then the crash is printed
        /// (Android would end the process here; the stand-in keeps running).
        /// </summary>
        public void Crash(Exception e)
        {
            Android.Runtime.AndroidEnvironment.Raise(e);
            DeviceOutput.Print("crash", e.ToString());
        }
    }
}
