// Stand-in for Mono.Android's notification API in Android.App: Notification (+Builder and
// styles), NotificationChannel, NotificationManager, PendingIntent, the called members only.
// Posted notifications are kept on the device and printed ("notification:", "sound:").
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Content;
using Android.Graphics;
using Android.Media;
using Android.OS;
using StandIn;

namespace Android.App
{
    public class Notification
    {
        internal string ChannelId;
        internal string Title;
        internal string Text;
        internal string SubText;
        internal string Ticker;
        internal string ContentInfo;
        internal string BigText;
        internal string SummaryText;
        internal Bitmap Picture;
        internal int SmallIcon;
        internal bool Ongoing;
        internal bool AutoCancel;
        internal PendingIntent ContentIntent;
        internal Android.Net.Uri Sound;
        internal long[] Vibrate;

        /// <summary>What the shade shows under the title: the text, else the big text, else the summary.</summary>
        internal string DisplayText => Text ?? BigText ?? SummaryText ?? "";

        public class Builder
        {
            private readonly Notification m_notification = new Notification();

            public Builder(Context context, string channelId)
            {
                m_notification.ChannelId = channelId;
            }

            public Builder SetOngoing(bool ongoing)
            {
                m_notification.Ongoing = ongoing;
                return this;
            }

            public Builder SetSmallIcon(int icon)
            {
                m_notification.SmallIcon = icon;
                return this;
            }

            public Builder SetTicker(string tickerText)
            {
                m_notification.Ticker = tickerText;
                return this;
            }

            public Builder SetContentTitle(string title)
            {
                m_notification.Title = title;
                return this;
            }

            public Builder SetContentText(string text)
            {
                m_notification.Text = text;
                return this;
            }

            public Builder SetContentIntent(PendingIntent intent)
            {
                m_notification.ContentIntent = intent;
                return this;
            }

            public Builder SetChannelId(string channelId)
            {
                m_notification.ChannelId = channelId;
                return this;
            }

            public Builder SetAutoCancel(bool autoCancel)
            {
                m_notification.AutoCancel = autoCancel;
                return this;
            }

            public Builder SetStyle(Style style)
            {
                style.ApplyTo(m_notification);
                return this;
            }

            public Builder SetSubText(string text)
            {
                m_notification.SubText = text;
                return this;
            }

            public Builder SetContentInfo(string info)
            {
                m_notification.ContentInfo = info;
                return this;
            }

            public Builder SetVibrate(long[] pattern)
            {
                m_notification.Vibrate = pattern;
                return this;
            }

            public Builder SetSound(Android.Net.Uri sound)
            {
                m_notification.Sound = sound;
                return this;
            }

            public Notification Build()
            {
                return (Notification)m_notification.MemberwiseClone();
            }
        }

        public abstract class Style
        {
            internal abstract void ApplyTo(Notification notification);
        }

        public class BigPictureStyle : Style
        {
            private Bitmap m_picture;
            private string m_summary;

            public BigPictureStyle BigPicture(Bitmap picture)
            {
                m_picture = picture;
                return this;
            }

            public BigPictureStyle SetSummaryText(string text)
            {
                m_summary = text;
                return this;
            }

            internal override void ApplyTo(Notification notification)
            {
                notification.Picture = m_picture;
                notification.SummaryText = m_summary;
            }
        }

        public class BigTextStyle : Style
        {
            private string m_bigText;
            private string m_summary;

            public BigTextStyle BigText(string text)
            {
                m_bigText = text;
                return this;
            }

            public BigTextStyle SetSummaryText(string text)
            {
                m_summary = text;
                return this;
            }

            internal override void ApplyTo(Notification notification)
            {
                notification.BigText = m_bigText;
                notification.SummaryText = m_summary;
            }
        }
    }

    public enum NotificationImportance
    {
        High = 4,
    }

    public enum NotificationVisibility
    {
        Public = 1,
    }

    public class NotificationChannel
    {
        /// <summary>A channel that was never given a sound plays the default notification sound.</summary>
        internal Android.Net.Uri Sound = Android.Net.Uri.Parse("content://settings/system/notification_sound");
        internal long[] VibrationPattern;

        /// <summary>
        /// The name and importance are not kept in this stub, unlike Android, where the channel
        /// stores both and the importance decides how strongly its notifications interrupt the
        /// user.
        /// </summary>
        public NotificationChannel(string id, string name, NotificationImportance importance)
        {
            Id = id;
        }

        public string Id { get; }
        public NotificationVisibility LockscreenVisibility { get; set; }

        /// <summary>
        /// The audio attributes are ignored in this stub, unlike Android, which stores them with
        /// the channel's sound and uses them when that sound plays.
        /// </summary>
        public void SetSound(Android.Net.Uri sound, AudioAttributes audioAttributes)
        {
            Sound = sound;
        }

        public void SetVibrationPattern(long[] pattern)
        {
            VibrationPattern = pattern;
        }
    }

    public class NotificationManager
    {
        private readonly List<PostedNotification> m_posted = new List<PostedNotification>();
        private readonly Dictionary<string, NotificationChannel> m_channels = new Dictionary<string, NotificationChannel>();

        internal NotificationManager()
        {
        }

        internal IReadOnlyList<PostedNotification> Posted
        {
            get
            {
                lock (m_posted)
                {
                    return m_posted.ToList();
                }
            }
        }

        /// <summary>As on Android, a channel keeps the settings it was first created with.</summary>
        public void CreateNotificationChannel(NotificationChannel channel)
        {
            lock (m_posted)
            {
                if (!m_channels.ContainsKey(channel.Id))
                    m_channels[channel.Id] = channel;
            }
        }

        /// <summary>
        /// Posts (or replaces) the notification with that id. From Android 8 it needs a created
        /// channel, whose sound plays; before, the notification's own sound plays.
        /// </summary>
        public void Notify(int id, Notification notification)
        {
            Android.Net.Uri sound;
            lock (m_posted)
            {
                if (Build.VERSION.SdkInt >= BuildVersionCodes.O)
                {
                    if (notification.ChannelId == null || !m_channels.TryGetValue(notification.ChannelId, out NotificationChannel channel))
                    {
                        DeviceOutput.Print("notification", id + " not shown: no channel " + notification.ChannelId);
                        return;
                    }
                    sound = channel.Sound;
                }
                else
                {
                    sound = notification.Sound;
                }
                m_posted.RemoveAll(p => p.Id == id);
                m_posted.Add(new PostedNotification(id, notification));
            }
            DeviceOutput.Print("notification", id + " " + notification.Title + " – " + notification.DisplayText);
            if (sound != null)
                DeviceOutput.Print("sound", sound.ToString());
        }

        public void Cancel(int id)
        {
            lock (m_posted)
            {
                m_posted.RemoveAll(p => p.Id == id);
            }
        }

        public void CancelAll()
        {
            lock (m_posted)
            {
                m_posted.Clear();
            }
        }
    }

    /// <summary>Immutable: the intent cannot be changed by whoever sends it (nothing does here).</summary>
    [Flags]
    public enum PendingIntentFlags
    {
        Immutable = 67108864,
    }

    public sealed class PendingIntent
    {
        internal PendingIntent(int requestCode, Intent intent)
        {
            RequestCode = requestCode;
            Intent = intent;
        }

        internal int RequestCode { get; }
        internal Intent Intent { get; }

        /// <summary>
        /// The flags are ignored in this stub, unlike Android, which applies them to the pending
        /// intent it returns; there, Immutable stops the sender from filling in or changing the
        /// intent.
        /// </summary>
        public static PendingIntent GetActivity(Context context, int requestCode, Intent intent, PendingIntentFlags flags)
        {
            return context.StandInDevice.GetPendingActivity(requestCode, intent);
        }
    }
}

namespace StandIn
{
    /// <summary>A notification in the device's shade.</summary>
    public sealed class PostedNotification
    {
        internal PostedNotification(int id, Android.App.Notification notification)
        {
            Id = id;
            Notification = notification;
        }

        public int Id { get; }
        public string Title => Notification.Title;
        public string Text => Notification.DisplayText;
        internal Android.App.Notification Notification { get; }
    }
}
