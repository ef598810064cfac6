// Stand-in for Mono.Android's Android.OS: Bundle, Build.VERSION, Environment, StrictMode, StatFs,
// IBinder/Binder, the called members only. The device reports API level 30 (Android 11, "R").
using System;
using System.Collections.Generic;
using System.Linq;
using StandIn;

namespace Android.OS
{
    /// <summary>
    /// Imitates Android.OS for a simulated device. Bundle is a plain dictionary whose typed getters
    /// give null, false or 0 for missing or mistyped keys. The SDK level and external storage
    /// folder come from the current device.
    /// </summary>
    public sealed class Bundle
    {
        private readonly Dictionary<string, object> m_values;

        internal Bundle()
        {
            m_values = new Dictionary<string, object>();
        }

        internal Bundle(Bundle other)
        {
            m_values = new Dictionary<string, object>(other.m_values);
        }

        public bool ContainsKey(string key)
        {
            return m_values.ContainsKey(key);
        }

        public IList<string> GetStringArrayList(string key)
        {
            return Get(key) as IList<string>;
        }

        public bool GetBoolean(string key)
        {
            return Get(key) is bool b && b;
        }

        public int GetInt(string key)
        {
            return Get(key) is int i ? i : 0;
        }

        internal object Get(string key)
        {
            return m_values.TryGetValue(key, out object value) ? value : null;
        }

        internal void Put(string key, object value)
        {
            m_values[key] = value;
        }
    }

    public enum BuildVersionCodes
    {
        JellyBeanMr1 = 17,
        Lollipop = 21,
        O = 26,
        R = 30,
    }

    public static class Build
    {
        public static class VERSION
        {
            public static BuildVersionCodes SdkInt => (BuildVersionCodes)AndroidDevice.Current.SdkInt;
        }
    }

    public static class Environment
    {
        /// <summary>Stands for /storage/emulated/0: the folder "external" in the device's data folder.</summary>
        public static Java.IO.File ExternalStorageDirectory => new Java.IO.File(AndroidDevice.Current.ExternalStorage);
    }

    /// <summary>Policies are accepted and have no effect here.</summary>
    public sealed class StrictMode
    {
        public static void SetVmPolicy(VmPolicy policy)
        {
        }

        public sealed class VmPolicy
        {
            public sealed class Builder
            {
                public VmPolicy Build()
                {
                    return new VmPolicy();
                }
            }
        }
    }

    /// <summary>Free space of the file system that holds the path.</summary>
    public class StatFs
    {
        private readonly string m_path;

        public StatFs(string path)
        {
            m_path = System.IO.Path.GetFullPath(path);
        }

        public long AvailableBytes => System.IO.DriveInfo.GetDrives()
            .Where(d => m_path.StartsWith(d.RootDirectory.FullName))
            .OrderByDescending(d => d.RootDirectory.FullName.Length)
            .First().AvailableFreeSpace;
    }

    public interface IBinder
    {
    }

    public class Binder : IBinder
    {
    }
}
