// Stand-in for Mono.Android's Android.Util: Log.Debug (printed as "log:") and DisplayMetrics,
// the called members only.
using StandIn;

namespace Android.Util
{
    public static class Log
    {
        public static int Debug(string tag, string msg)
        {
            DeviceOutput.Print("log", "D/" + tag + ": " + msg);
            return 0;
        }
    }

    public class DisplayMetrics
    {
        internal DisplayMetrics(int widthPixels, int heightPixels, float density)
        {
            WidthPixels = widthPixels;
            HeightPixels = heightPixels;
            Density = density;
        }

        public int WidthPixels { get; }
        public int HeightPixels { get; }
        /// <summary>Pixels per density-independent unit.</summary>
        public float Density { get; }
    }
}
