// Stand-in for Mono.Android's Android.App (not available off Android): Activity, Application,
// Service, ActivityManager and the [Activity]/[Service]/[IntentFilter] attributes, the called
// members only. The lifecycle calls come from the device stand-in (StandIn.AndroidDevice).
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Content.PM;
using Android.OS;
using StandIn;

namespace Android.App
{
    /// <summary>
    /// Imitates Android.App for a simulated device. The device drives the internal Perform calls,
    /// which run the On hooks, and resume and pause also set the resumed flag and print to the
    /// device output. ActivityManager reads that flag and the device's service list.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }
        public string Icon { get; set; }
        public bool MainLauncher { get; set; }
        public ConfigChanges ConfigurationChanges { get; set; }
        public string Theme { get; set; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class ServiceAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public sealed class IntentFilterAttribute : Attribute
    {
        public IntentFilterAttribute(string[] actions)
        {
            Actions = actions;
        }

        public string[] Actions { get; }
        public string[] Categories { get; set; }
        public int Priority { get; set; }
        public string DataScheme { get; set; }
    }

    public class Activity : Context
    {
        private ScreenOrientation m_requestedOrientation = ScreenOrientation.Unspecified;

        internal bool IsResumedInternal { get; private set; }

        /// <summary>The intent that started this activity.</summary>
        public Intent Intent { get; set; }

        public ScreenOrientation RequestedOrientation
        {
            get { return m_requestedOrientation; }
            set
            {
                m_requestedOrientation = value;
                StandInDevice.SetOrientation(value);
            }
        }

        protected virtual void OnCreate(Bundle savedInstanceState)
        {
        }

        protected virtual void OnResume()
        {
        }

        protected virtual void OnPause()
        {
        }

        protected virtual void OnNewIntent(Intent intent)
        {
        }

        protected virtual void OnSaveInstanceState(Bundle outState)
        {
        }

        public virtual void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
        }

        /// <summary>The back key with nothing left to go back to: the activity finishes.</summary>
        public virtual void OnBackPressed()
        {
            Finish();
        }

        public void Finish()
        {
            StandInDevice.Looper.Post(() => StandInDevice.FinishActivity(this));
        }

        /// <summary>Answered later through OnRequestPermissionsResult: granted when the manifest asks for the permission.</summary>
        public void RequestPermissions(string[] permissions, int requestCode)
        {
            StandInDevice.RequestPermissions(this, permissions, requestCode);
        }

        internal void PerformCreate()
        {
            // This always passes null, so a Bundle saved in OnSaveInstanceState never comes back,
            // unlike Android, which hands it to a recreated activity.
            OnCreate(null);
        }

        internal void PerformResume()
        {
            IsResumedInternal = true;
            DeviceOutput.Print("activity", GetType().Name + " resumed");
            OnResume();
        }

        internal void PerformPause()
        {
            IsResumedInternal = false;
            DeviceOutput.Print("activity", GetType().Name + " paused");
            OnPause();
        }

        internal void PerformNewIntent(Intent intent)
        {
            OnNewIntent(intent);
        }
    }

    public class Application : Context
    {
        /// <summary>The application context of the running device.</summary>
        public static Context Context => AndroidDevice.Current.ApplicationContext;
    }

    public abstract class Service : Context
    {
        public virtual void OnCreate()
        {
        }

        public virtual StartCommandResult OnStartCommand(Intent intent, StartCommandFlags flags, int startId)
        {
            return StartCommandResult.Sticky;
        }

        public virtual void OnDestroy()
        {
        }

        public virtual IBinder OnBind(Intent intent)
        {
            return null;
        }

        /// <summary>The service's ongoing notification is posted under the id.</summary>
        public void StartForeground(int id, Notification notification)
        {
            StandInDevice.NotificationManager.Notify(id, notification);
        }
    }

    public enum StartCommandResult
    {
        Sticky = 1,
    }

    /// <summary>The device starts services without flags.</summary>
    [Flags]
    public enum StartCommandFlags
    {
    }

    /// <summary>Lower is more important.</summary>
    public enum Importance
    {
        Foreground = 100,
        Service = 300,
        Cached = 400,
    }

    public class ActivityManager
    {
        private readonly AndroidDevice m_device;

        internal ActivityManager(AndroidDevice device)
        {
            m_device = device;
        }

        /// <summary>The app's one process: foreground while an activity is resumed, else service or cached.</summary>
        public IList<RunningAppProcessInfo> RunningAppProcesses
        {
            get
            {
                // Only three levels are reported, unlike Android, which also has levels such as
                // visible (200), so a paused but still visible activity counts as service or
                // cached here.
                Importance importance = m_device.TopActivity?.IsResumedInternal == true ? Importance.Foreground
                    : m_device.Services.Count > 0 ? Importance.Service : Importance.Cached;
                return new List<RunningAppProcessInfo> { new RunningAppProcessInfo(importance) };
            }
        }

        public IList<RunningServiceInfo> GetRunningServices(int maxNum)
        {
            return m_device.Services
                .Take(maxNum)
                .Select(s => new RunningServiceInfo(new ComponentName(m_device.PackageName, Java.Lang.Class.FromType(s.GetType()).CanonicalName)))
                .ToList();
        }

        public class RunningAppProcessInfo
        {
            internal RunningAppProcessInfo(Importance importance)
            {
                Importance = importance;
            }

            public Importance Importance { get; }
        }

        public class RunningServiceInfo
        {
            internal RunningServiceInfo(ComponentName service)
            {
                Service = service;
            }

            public ComponentName Service { get; }
        }
    }
}
