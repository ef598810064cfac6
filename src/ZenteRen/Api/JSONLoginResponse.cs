using System.Collections.Generic;

namespace ZenteRen.Api
{
    /// <summary>
    /// Reply of the login call. LoginData holds the keys IrasProject.ApplyLoginData reads; a
    /// refused login only carries LoginIncorrect and the ban counters.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONLoginResponse
    {
        public bool LoginIncorrect;
        public int AttemptsLeft;
        public bool Banned;
        public int BanTime;
        public string sid;
        public int ApiVersion;
        public bool WartungsBox;
        public Dictionary<string, string> LoginData;
        public RightConfig FatRights;
        public ObjektLizenzen ObjektLizenzen;
        public EndState EndState;
        public BoxFeatures BoxFeatures;
        public List<ExportOption> ExportoptionsHistory;
        public List<ExportOption> ExportoptionsRevision;
        public FBFConfig FBFConfig;

        public JSONLoginResponse()
        {
            sid = string.Empty;
            LoginData = new Dictionary<string, string>();
            FatRights = new RightConfig() { isWriteable = false };
            ObjektLizenzen = new ObjektLizenzen();
            EndState = new EndState();
            BoxFeatures = new BoxFeatures();
            ExportoptionsHistory = new List<ExportOption>();
            ExportoptionsRevision = new List<ExportOption>();
        }
    }

    /// <summary>
    /// Short reply of commands and actions: {"result":b} plus the id or url some calls add.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONResult
    {
        public bool result;
        public int revisionID;
        public int id;
        public string url;

        public JSONResult()
        {
            url = string.Empty;
        }
    }
}
