// Stand-in for Mono.Android's Android.Manifest.Permission names, the called members only.
namespace Android
{
    /// <summary>
    /// Permission name strings under the same names as Android's.
    /// </summary>
    public static class Manifest
    {
        public static class Permission
        {
            public const string ReadExternalStorage = "android.permission.READ_EXTERNAL_STORAGE";
            public const string ReceiveBootCompleted = "android.permission.RECEIVE_BOOT_COMPLETED";
            public const string WriteExternalStorage = "android.permission.WRITE_EXTERNAL_STORAGE";
        }
    }
}
