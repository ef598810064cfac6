/*
 * Downloads one exported file over HTTP into the app's base directory and offers it to the user.
 * Start sends a GET with the project's session cookie, plus Basic authentication when the URL
 * carries user info. It saves a successful body under the export name, updates the download
 * notification with a view intent, opens a share chooser, and then raises DownloadFinished. The
 * static helpers start such downloads through SYLELIADownloadManager with an escaped URL. When the
 * server reports AsyncDocGeneration, the signature data is posted instead of downloading.
 */
namespace ZenteRen.Utility
{
    using Android.App;
    using Android.Content;
    using Android.Net;
    using ZenteRen;
    using ZenteRen.Api;
    using ZenteRen.IrasBasicCommon.Utility;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Text;
    using System.Threading;
    using Uri = Android.Net.Uri;

    public class Download
    {
        string m_url;
        string m_exportname;
        string m_title;
        string m_mimetype;
        /// <summary>
        /// The same id is used for every notification update of this download, so later updates
        /// replace earlier ones.
        /// </summary>
        int m_notificaitonid = 0;
        IrasProject m_project;
        CancellationTokenSource m_CancellationTokenSource;

        Uri m_fileuri = null;

        public string Exportname { get { return m_exportname; } }
        public string MimeType { get { return m_mimetype; } }
        public Uri FileUri { get { return m_fileuri; } }          

        public Download(string _url, string _exportname, string _title, string _mimetype, int _notifcationid, IrasProject _proj)
        {
            m_url = _url;
            m_exportname = _exportname;
            m_title = _title;
            m_mimetype = _mimetype;
            m_notificaitonid = _notifcationid;
            m_CancellationTokenSource = new CancellationTokenSource();
            m_project = _proj;
        }

        private System.Net.Http.HttpClient GetNewHttpClient()
        {
            return new System.Net.Http.HttpClient();            
        }

        /// <summary>
        /// async void, so callers cannot await it. Completion is signalled only through
        /// DownloadFinished, and a failed or refused download ends with a log entry and no event.
        /// </summary>
        public async void Start()
        {
            using (var client = GetNewHttpClient())
            {
                // 900000 ms is 15 minutes.
                client.Timeout = new TimeSpan(0, 0, 0, 0, 900000);
                System.Uri uri = new System.Uri(m_url);
                // User info such as "user:pass" in the URL becomes a Basic header holding the
                // Base64 of "user:pass" in ASCII. Any other shape sends no header, for example no
                // colon, or "a:b:c", which splits into three parts.
                if ((uri.UserInfo != null) && (uri.UserInfo!=string.Empty))
                {
                    string[] up = uri.UserInfo.Split(':');
                    if ((up != null) && (up.Count() == 2))
                    {
                        string user = up[0];
                        string password = up[1];                        
                        client.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Basic", 
                            Convert.ToBase64String(System.Text.Encoding.ASCII.GetBytes(string.Format("{0}:{1}", user, password))));
                    }
                }

                try
                {
                    var request = new System.Net.Http.HttpRequestMessage(System.Net.Http.HttpMethod.Get, m_url);
                    // A PHPSESSID session is sent twice, once as it is and once renamed to REZEPT.
                    // For example, "PHPSESSID=abc" gives the cookie "PHPSESSID=abc; REZEPT=abc".
                    if ((m_project.Api.SessionString.Contains("PHPSESSID")))
                    {
                        request.Headers.Add("Cookie", m_project.Api.SessionString + "; " + m_project.Api.SessionString.Replace("PHPSESSID", "REZEPT"));
                    }
                    else
                    {
                        request.Headers.Add("Cookie", m_project.Api.SessionString);
                    }

                    // Only a successful response is saved; an error answer ends the download with a
                    // log entry, so no error page lands under the export name.
                    var response = await client.SendAsync(request);
                    if (!response.IsSuccessStatusCode)
                    {
                        Log.Write(LogCategory.Api, "filedownload failed " + (int)response.StatusCode + " " + m_exportname);
                        return;
                    }
                    var content = await response.Content.ReadAsByteArrayAsync();
                    // Written to BaseDirectory plus "/" plus the export name. The file URI below
                    // is built from the same path.
                    await Systemtools.WriteAllBytes(this.Path + "/" + m_exportname, content);

                    var intent = new Intent(Intent.ActionView);
                    m_fileuri = Uri.Parse("file:///" + this.Path + "/" + m_exportname);
                    intent.SetDataAndType(m_fileuri, m_mimetype);
                    intent.SetFlags(ActivityFlags.NewTask);
                    // The viewing app gets read permission on the file URI. The view intent is
                    // wrapped in the completion notification.
                    intent.AddFlags(ActivityFlags.GrantReadUriPermission);
                    var pendingIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.Immutable);
                    updateDownloadNotification(pendingIntent, "(complete)");

                    var intent2 = new Intent();
                    intent2.SetAction(Intent.ActionSend);
                    intent2.PutExtra(Intent.ExtraStream, m_fileuri);
                    intent2.SetType(m_mimetype);
                    // Started from MainActivity.Instance. If that throws, the catch logs it and
                    // DownloadFinished is not raised.
                    XamarinTest.Droid.MainActivity.Instance.StartActivity(Intent.CreateChooser(intent2, Txt.Get(Text.IntentExportierenNach)));

                    OnDownloadFinished();
                }
                catch (Exception e)
                {
                    Log.Write(LogCategory.Api, "filedownloadex " + e.Message);
                    return;
                }
            }
        }

        private void updateDownloadNotification(PendingIntent _pendingintent, string _addtext)
        {
            // The notification is never ongoing. The text is the export name with the suffix
            // appended directly, for example "report.pdf(complete)".
            IrasBasicApp.Inst.ShowNotification(Application.Context, m_title, m_exportname +  _addtext, false, m_notificaitonid, 2131165313, _pendingintent, null, null, false, false, false);            
        }

        private string Path
        {
            get { return IrasBasicApp.BaseDirectory; }
        }
            
        /// <summary>
        /// Builds the same completion notification as Start, but without the read-permission flag
        /// and the share chooser, then raises DownloadFinished.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            var intent = new Intent(Intent.ActionView);
            m_fileuri = Uri.Parse("file:///" + this.Path + "/" + m_exportname);
            intent.SetDataAndType(m_fileuri, m_mimetype);
            intent.SetFlags(ActivityFlags.NewTask);
            var pendingIntent = PendingIntent.GetActivity(Application.Context, 0, intent, PendingIntentFlags.Immutable);
            updateDownloadNotification(pendingIntent, "(complete)");

            OnDownloadFinished();
        }

        /// <summary>
        /// Puts bytes received over total into the notification text, for example
        /// "report.pdf(512/2048)", with no tap action.
        /// </summary>
        void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            Systemtools.ConsoleWriteLine("downloadprogress " + e.BytesReceived + " / " + e.TotalBytesToReceive);
            updateDownloadNotification(null, "("+e.BytesReceived+"/" +e.TotalBytesToReceive+")");
        }

        private void OnDownloadFinished()
        {
            if (_downloadFinished != null)
                _downloadFinished(this, EventArgs.Empty);
        }

        private EventHandler _downloadFinished = null;
        /// <summary>
        /// A delegate already in the invocation list is not added again. Subscribing the same
        /// handler twice therefore still calls it once per finished download.
        /// </summary>
        internal event EventHandler DownloadFinished
        {
            add
            {
                if (_downloadFinished == null || !_downloadFinished.GetInvocationList().Contains(value))
                {
                    _downloadFinished += value;
                }
            }
            remove
            {
                _downloadFinished -= value;
            }
        }

        /// <summary>
        /// The URL is escaped by GetEncodedApiAdress first. Every generated document uses the fixed
        /// title "IRAS - Export".
        /// </summary>
        internal static void downloadGeneratedDoc(string url, string exportname, string _mimetype, IrasProject _proj)
        {
            SYLELIADownloadManager.StartDownload(WebApi.GetEncodedApiAdress(url), exportname, "IRAS - Export", _mimetype, _proj);
        }


        /// <summary>
        /// Does nothing for URLs that do not start with "http". With AsyncDocGeneration, each
        /// signature is posted as Sign_1 to Sign_n, and the whole list is added as SignData: JSON,
        /// then UTF-8 bytes, then Base64. For example, two signatures give Sign_1, Sign_2 and
        /// SignData. The POST goes to the URL with "&amp;NewWay=1" appended and uses an 8500 ms
        /// timeout.
        /// </summary>
        internal static async void downloadExport(string url, string exportname, string _mimetype, IrasProject _proj, List<SignData> _sings = null)
        {
            if (url.StartsWith("http"))
            {
                if (_proj.Api.BoxFeatures.AsyncDocGeneration)
                {
                    var postParams = new List<KeyValuePair<string, string>>();
                    if (_sings != null && _sings.Count>0)
                    {
                        for (int i=0;i<_sings.Count;i++)
                        {
                            postParams.Add(new KeyValuePair<string, string>("Sign_"+(i+1), _sings[i].Sign));
                        }

                        postParams.Add(new KeyValuePair<string, string>("SignData", Convert.ToBase64String(Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(_sings)))));
                    }

                    await _proj.WebAccess.RunPostCommandAsync(url + "&NewWay=1", postParams, 8500, _proj.Api);
                }
                else
                {
                    SYLELIADownloadManager.StartDownload(WebApi.GetEncodedApiAdress(url), exportname, "IRAS - Export", _mimetype, _proj);
                }
            }
        }

        /// <summary>
        /// Returns one entry per option in list order, with type and description joined by a space,
        /// for example "pdf Report". An empty list gives an empty list.
        /// </summary>
        internal static List<string> getExportOptionItems(List<ExportOption> _list)
        {
            List<string> l = new List<string>();            

            Systemtools.ConsoleWriteLine("getExportOptionItems");

            foreach (var s in _list)
            {
                Systemtools.ConsoleWriteLine("exopt " + s.type);
                l.Add(s.type + " " + s.description);
            }
            return l;
        }        
    }
}
