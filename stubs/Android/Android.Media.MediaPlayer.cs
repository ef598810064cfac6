// Stand-in for Mono.Android's Android.Media.MediaPlayer, the called members only. The device has
// no loudspeaker: Start prints the sound ("sound: FILE") and the playback ends at once (Completion
// follows on the main thread).
using System;
using System.IO;
using StandIn;

namespace Android.Media
{
    public class MediaPlayer
    {
        private readonly AndroidDevice m_device = AndroidDevice.Current;
        private string m_path;

        public event EventHandler Completion;

        public bool IsPlaying { get; private set; }

        /// <summary>A missing file fails here, as on Android.</summary>
        public void SetDataSource(string path)
        {
            if (!File.Exists(path))
                throw new FileNotFoundException("no such sound file", path);
            m_path = path;
        }

        public void Prepare()
        {
        }

        public void Start()
        {
            IsPlaying = true;
            DeviceOutput.Print("sound", m_path);
            m_device.Looper.Post(() =>
            {
                if (!IsPlaying)
                    return;
                IsPlaying = false;
                Completion?.Invoke(this, EventArgs.Empty);
            });
        }

        public void Stop()
        {
            IsPlaying = false;
        }

        public void Release()
        {
            IsPlaying = false;
        }
    }
}
