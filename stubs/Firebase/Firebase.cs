// Stand-in for Xamarin.Firebase.Iid and Xamarin.Firebase.Messaging (packages not served here):
// FirebaseInstanceId.Instance.Token and FirebaseMessagingService/RemoteMessage, the called
// members only. The device host delivers a push by calling OnMessageReceived on the app's
// service.
using System;
using System.Collections.Generic;
using System.IO;
using System.Security.Cryptography;

namespace Firebase.Iid
{
    public class FirebaseInstanceId
    {
        public static FirebaseInstanceId Instance { get; } = new FirebaseInstanceId();

        private string m_token;

        /// <summary>
        /// This device's push token: made once and kept in the device's data folder, so it stays
        /// the same across starts.
        /// </summary>
        public string Token
        {
            get
            {
                lock (this)
                {
                    if (m_token == null)
                    {
                        string path = Path.Combine(StandIn.DeviceOutput.DataDir, "firebase_token");
                        if (File.Exists(path))
                        {
                            m_token = File.ReadAllText(path).Trim();
                        }
                        else
                        {
                            m_token = Convert.ToBase64String(RandomNumberGenerator.GetBytes(48)).Replace('+', '-').Replace('/', '_');
                            Directory.CreateDirectory(StandIn.DeviceOutput.DataDir);
                            File.WriteAllText(path, m_token);
                        }
                    }
                    return m_token;
                }
            }
        }
    }
}

namespace Firebase.Messaging
{
    public class RemoteMessage
    {
        public RemoteMessage(string from, IDictionary<string, string> data)
        {
            From = from;
            Data = data;
        }

        public string From { get; }
        public IDictionary<string, string> Data { get; }
    }

    public class FirebaseMessagingService : Android.App.Service
    {
        public virtual void OnMessageReceived(RemoteMessage message)
        {
        }
    }
}
