using System;

namespace ZenteRen
{
    /// <summary>
    /// Connection data of one project and the URL forms of the box: api calls go to
    /// "/api.php?sid=&lt;session id&gt;&amp;" and the callers append "Name=1&amp;k=v…".
    /// </summary>
    public class ServerBoxApiSettings
    {
        /// <summary>
        /// host[:port] without scheme.
        /// </summary>
        public string ServerUrl { get; private set; }
        public string User { get; private set; }
        public string Password { get; private set; }
        public IrasOperatingSystem Os { get; private set; }
        public bool Https { get; private set; }
        public string WBProject { get; private set; }
        public IrasProject.ProjectType_e ProjectType { get; private set; }
        public string UniqueID { get; private set; }
        public string ParentUniqueID { get; private set; }

        public string UrlPrefix
        {
            get { return Https ? "https://" : "http://"; }
        }

        public ServerBoxApiSettings(string serverUrl, string user, string password, IrasOperatingSystem os, bool https, string wbProject, IrasProject.ProjectType_e type, string uniqueID, string parentUniqueID)
        {
            ServerUrl = serverUrl;
            User = user;
            Password = password;
            Os = os;
            Https = https;
            WBProject = wbProject;
            ProjectType = type;
            UniqueID = uniqueID;
            ParentUniqueID = parentUniqueID;
        }

        /// <summary>
        /// sid is the session string ("PHPSESSID=&lt;id&gt;" or the bare id); the result ends in
        /// "&amp;" so callers append their parameters.
        /// </summary>
        public string BuildApiUrl(string sid)
        {
            return UrlPrefix + ServerUrl + "/api.php?sid=" + SessionId(sid) + "&";
        }

        public string BuildApiCamUrl(string sid, string camKey, int step)
        {
            return UrlPrefix + ServerUrl + "/cam.php?sid=" + SessionId(sid) + "&key=" + Uri.EscapeDataString(camKey ?? "") + "&step=" + step;
        }

        static string SessionId(string sid)
        {
            return (sid ?? "").Replace("PHPSESSID=", "");
        }
    }
}
