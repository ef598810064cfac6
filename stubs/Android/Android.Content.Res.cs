// Stand-in for Mono.Android's Android.Content.Res: Resources with the device's display metrics
// and the system configuration's locale, the called members only.
using StandIn;

namespace Android.Content.Res
{
    public class Resources
    {
        private readonly AndroidDevice m_device;

        internal Resources(AndroidDevice device)
        {
            m_device = device;
        }

        /// <summary>The system's resources: its configuration carries the system locale.</summary>
        public static Resources System => new Resources(AndroidDevice.Current);

        public Configuration Configuration => new Configuration(new Java.Util.Locale(m_device.Language));

        public Android.Util.DisplayMetrics DisplayMetrics => new Android.Util.DisplayMetrics(m_device.WidthPixels, m_device.HeightPixels, m_device.Density);
    }

    public class Configuration
    {
        internal Configuration(Java.Util.Locale locale)
        {
            Locale = locale;
        }

        public Java.Util.Locale Locale { get; }
    }
}
