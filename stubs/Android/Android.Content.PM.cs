// Stand-in for Mono.Android's Android.Content.PM: PackageManager (the app's own package info from
// its manifest), ConfigChanges, ScreenOrientation, Permission, the called members only.
using System;
using StandIn;

namespace Android.Content.PM
{
    [Flags]
    public enum ConfigChanges
    {
        Orientation = 128,
        ScreenSize = 1024,
    }

    public enum ScreenOrientation
    {
        Unspecified = -1,
        Landscape = 0,
        Portrait = 1,
    }

    public enum Permission
    {
        Denied = -1,
        Granted = 0,
    }

    /// <summary>The flags the app passes are all 0.</summary>
    [Flags]
    public enum PackageInfoFlags
    {
    }

    public class PackageManager
    {
        private readonly AndroidDevice m_device;

        internal PackageManager(AndroidDevice device)
        {
            m_device = device;
        }

        /// <summary>Only the app's own package is installed.</summary>
        public PackageInfo GetPackageInfo(string packageName, PackageInfoFlags flags)
        {
            if (packageName != m_device.PackageName)
                throw new NameNotFoundException(packageName);
            return new PackageInfo(m_device.VersionName, m_device.VersionCode);
        }

        public class NameNotFoundException : Exception
        {
            public NameNotFoundException(string name) : base(name)
            {
            }
        }
    }

    public class PackageInfo
    {
        internal PackageInfo(string versionName, int versionCode)
        {
            VersionName = versionName;
            VersionCode = versionCode;
        }

        public string VersionName { get; }
        public int VersionCode { get; }
    }
}
