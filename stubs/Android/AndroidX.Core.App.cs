// Stand-in for AndroidX.Core's NotificationCompat (the pre-Android-8 notification builder), the
// called members only. Build() gives an Android.App.Notification.
using Android.App;
using Android.Content;
using Android.Graphics;

namespace AndroidX.Core.App
{
    public class NotificationCompat
    {
        public class Builder
        {
            private readonly Notification m_notification = new Notification();

            public Builder(Context context)
            {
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
                var notification = new Notification();
                notification.Title = m_notification.Title;
                notification.Text = m_notification.Text;
                notification.Ticker = m_notification.Ticker;
                notification.ContentInfo = m_notification.ContentInfo;
                notification.BigText = m_notification.BigText;
                notification.SummaryText = m_notification.SummaryText;
                notification.Picture = m_notification.Picture;
                notification.SmallIcon = m_notification.SmallIcon;
                notification.Ongoing = m_notification.Ongoing;
                notification.AutoCancel = m_notification.AutoCancel;
                notification.ContentIntent = m_notification.ContentIntent;
                notification.Sound = m_notification.Sound;
                notification.Vibrate = m_notification.Vibrate;
                return notification;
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
}
