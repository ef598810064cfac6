/*
 * Starts downloads with rising ids and forwards each finish to the listener set by Init.
 */
using System;

namespace ZenteRen.Utility
{
    class SYLELIADownloadManager
    {
        private static int m_id = 0;

        private static IDownloadRequest _downloadReuqest;

        public static void Init(IDownloadRequest _reqsource)
        {
            _downloadReuqest = _reqsource;
        }

        public static Download StartDownload(string _url, string _exportname, string _title, string _mimetype, IrasProject _proj)
        {
            // Ids start at 0 and rise by one per download for the life of the process.
            Download dl = new Download(_url, _exportname, _title, _mimetype, m_id++, _proj);

            // Subscribed before Start, so a finish raised during Start is still forwarded.
            dl.DownloadFinished += dl_DownloadFinished;

            dl.Start();

            return dl;
        }

        private static void dl_DownloadFinished(object sender, EventArgs e)
        {
            // Without a prior Init the finish is dropped silently.
            if (_downloadReuqest != null)
            {
                _downloadReuqest.DownloadFinished(sender as Download);
            }
        }
    }
}
