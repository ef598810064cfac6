// Stand-in for Mono.Android's Android.Content: Context, Intent, BroadcastReceiver and its
// attribute, ActivityFlags, ComponentName, the called members only. Every Context belongs to the
// device that was running when it was made.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Android.Content.PM;
using Android.Content.Res;
using Android.OS;
using StandIn;

namespace Android.Content
{
    /// <summary>
    /// Imitates Android.Content for a simulated device. Each Context takes the device that is
    /// current when it is built and hands activity and service starts, system services and folders
    /// to it. Intent keeps its action, data, type, flags, categories and extras itself so the
    /// device can compare and describe them.
    /// </summary>
    public abstract class Context
    {
        public const string ActivityService = "activity";
        public const string NotificationService = "notification";

        protected Context()
        {
            StandInDevice = AndroidDevice.Current;
        }

        internal AndroidDevice StandInDevice { get; }

        public virtual string PackageName => StandInDevice.PackageName;

        public virtual Context ApplicationContext => StandInDevice.ApplicationContext;

        public virtual PackageManager PackageManager => new PackageManager(StandInDevice);

        public virtual Resources Resources => new Resources(StandInDevice);

        public virtual object GetSystemService(string name)
        {
            switch (name)
            {
                case NotificationService:
                    return StandInDevice.NotificationManager;
                case ActivityService:
                    return new Android.App.ActivityManager(StandInDevice);
                default:
                    return null;
            }
        }

        public virtual void StartActivity(Intent intent)
        {
            StandInDevice.StartActivity(intent);
        }

        public virtual ComponentName StartService(Intent service)
        {
            return StandInDevice.StartService(service);
        }

        public virtual ComponentName StartForegroundService(Intent service)
        {
            // This is the same as StartService in this stub, unlike Android 8 and later, where the
            // service must call StartForeground soon after starting or the app is stopped with an
            // error.
            return StandInDevice.StartService(service);
        }

        /// <summary>The app's private files folder (/data/data/PACKAGE/files), made on first use.</summary>
        public virtual Java.IO.File FilesDir
        {
            get
            {
                string path = Path.Combine(StandInDevice.DataDir, "data", PackageName, "files");
                Directory.CreateDirectory(path);
                return new Java.IO.File(path);
            }
        }

        /// <summary>The app's folder on external storage (Android/data/PACKAGE/files), made on first use.</summary>
        public virtual Java.IO.File GetExternalFilesDir(string type)
        {
            string path = Path.Combine(StandInDevice.ExternalStorage, "Android", "data", PackageName, "files");
            if (type != null)
                path = Path.Combine(path, type);
            Directory.CreateDirectory(path);
            return new Java.IO.File(path);
        }
    }

    public class Intent
    {
        public const string ActionMain = "android.intent.action.MAIN";
        public const string ActionSend = "android.intent.action.SEND";
        public const string ActionView = "android.intent.action.VIEW";
        public const string ActionBootCompleted = "android.intent.action.BOOT_COMPLETED";
        public const string ActionLocaleChanged = "android.intent.action.LOCALE_CHANGED";
        public const string ActionPackageReplaced = "android.intent.action.PACKAGE_REPLACED";
        public const string CategoryDefault = "android.intent.category.DEFAULT";
        public const string CategoryLauncher = "android.intent.category.LAUNCHER";
        public const string ExtraEmail = "android.intent.extra.EMAIL";
        public const string ExtraStream = "android.intent.extra.STREAM";
        public const string ExtraSubject = "android.intent.extra.SUBJECT";
        public const string ExtraText = "android.intent.extra.TEXT";
        internal const string ActionChooser = "android.intent.action.CHOOSER";
        internal const string ExtraIntent = "android.intent.extra.INTENT";
        internal const string ExtraTitle = "android.intent.extra.TITLE";

        private readonly List<string> m_categories = new List<string>();
        private Bundle m_extras;
        private string m_type;

        public Intent()
        {
        }

        public Intent(string action)
        {
            Action = action;
        }

        /// <summary>An explicit intent for that activity or service class.</summary>
        public Intent(Context packageContext, System.Type type)
        {
            // The context is ignored and only the class is kept, unlike Android, which also takes
            // the package from the context.
            ComponentType = type;
        }

        internal Intent(Intent other)
        {
            Action = other.Action;
            Data = other.Data;
            m_type = other.m_type;
            Flags = other.Flags;
            ComponentType = other.ComponentType;
            m_categories.AddRange(other.m_categories);
            m_extras = other.m_extras == null ? null : new Bundle(other.m_extras);
        }

        public string Action { get; set; }

        public Android.Net.Uri Data { get; internal set; }

        /// <summary>The extras, or null when none were put.</summary>
        public Bundle Extras => m_extras;

        internal ActivityFlags Flags { get; private set; }

        internal System.Type ComponentType { get; }

        public Intent SetAction(string action)
        {
            Action = action;
            return this;
        }

        /// <summary>Replaces the flags.</summary>
        public Intent SetFlags(ActivityFlags flags)
        {
            Flags = flags;
            return this;
        }

        public Intent AddFlags(ActivityFlags flags)
        {
            Flags |= flags;
            return this;
        }

        public Intent AddCategory(string category)
        {
            m_categories.Add(category);
            return this;
        }

        public Intent SetDataAndType(Android.Net.Uri data, string type)
        {
            Data = data;
            m_type = type;
            return this;
        }

        public Intent SetType(string type)
        {
            m_type = type;
            return this;
        }

        public Intent PutExtra(string name, string value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, string[] value)
        {
            return Put(name, value);
        }

        public Intent PutExtra(string name, Android.Net.Uri value)
        {
            return Put(name, value);
        }

        public Intent PutStringArrayListExtra(string name, IList<string> value)
        {
            return Put(name, value.ToList());
        }

        public static Intent CreateChooser(Intent target, string title)
        {
            return new Intent(ActionChooser).Put(ExtraIntent, target).Put(ExtraTitle, title);
        }

        private Intent Put(string name, object value)
        {
            if (m_extras == null)
                m_extras = new Bundle();
            m_extras.Put(name, value);
            return this;
        }

        /// <summary>Android's filterEquals: action, data, type, class and categories; extras do not count.</summary>
        internal bool FilterEquals(Intent other)
        {
            return Action == other.Action && Data?.ToString() == other.Data?.ToString() && m_type == other.m_type
                && ComponentType == other.ComponentType && m_categories.OrderBy(c => c).SequenceEqual(other.m_categories.OrderBy(c => c));
        }

        /// <summary>One line for the device's output: data, type and the send extras.</summary>
        internal string Describe()
        {
            var parts = new List<string>();
            if (Data != null)
                parts.Add(Data.ToString());
            if (m_type != null)
                parts.Add("(" + m_type + ")");
            if (m_extras?.Get(ExtraEmail) is string[] to)
                parts.Add("to " + string.Join(", ", to));
            if (m_extras?.Get(ExtraSubject) is string subject)
                parts.Add("\"" + subject + "\"");
            if (m_extras?.Get(ExtraStream) is Android.Net.Uri stream)
                parts.Add(stream.ToString());
            if (m_extras?.Get(ExtraText) is string text)
                parts.Add(text.Split('\n')[0]);
            if (parts.Count == 0)
                parts.Add(Action ?? ComponentType?.Name);
            return string.Join(" ", parts);
        }
    }

    [Flags]
    public enum ActivityFlags
    {
        GrantReadUriPermission = 1,
        ClearTop = 67108864,
        NewTask = 268435456,
        SingleTop = 536870912,
    }

    public abstract class BroadcastReceiver
    {
        public abstract void OnReceive(Context context, Intent intent);
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BroadcastReceiverAttribute : Attribute
    {
    }

    public class ComponentName
    {
        /// <summary>
        /// The package is dropped and only the class name is kept, unlike Android's ComponentName,
        /// which also holds the package.
        /// </summary>
        public ComponentName(string pkg, string cls)
        {
            ClassName = cls;
        }

        public string ClassName { get; }
    }

    /// <summary>Only named by an unused property of the app.</summary>
    public interface ISharedPreferences
    {
    }
}
