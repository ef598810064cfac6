// Stand-in for Mono.Android's Android.Media.AudioAttributes (a channel's sound attributes), the
// called members only.
namespace Android.Media
{
    public enum AudioContentType
    {
        Sonification = 4,
    }

    public enum AudioUsageKind
    {
        Notification = 5,
    }

    public class AudioAttributes
    {
        private AudioAttributes()
        {
        }

        /// <summary>The device plays every sound the same way, so the attributes are not kept.</summary>
        public class Builder
        {
            public Builder SetContentType(AudioContentType contentType)
            {
                return this;
            }

            public Builder SetUsage(AudioUsageKind usage)
            {
                return this;
            }

            public AudioAttributes Build()
            {
                return new AudioAttributes();
            }
        }
    }
}
