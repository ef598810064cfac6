using System.Collections.Generic;

namespace ZenteRen.Api
{
    /// <summary>
    /// Common reply of the api.php requests (events, header, history). The sections that callers
    /// read before checking the reply are created here, so a reply without them still has
    /// non-null objects.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JsonAPIRequestData
    {
        public int ServerConnection;

        public IrasBasicBoxData irasBasicBox;

        public EventAndPresentResponse isNewEventAndPresentCheck;

        public List<ServerBoxCountedLevelEvent> levelHeader;

        public List<ServerBoxHistoryEvent> history;

        public JsonAPIRequestData()
        {
            irasBasicBox = new IrasBasicBoxData();
            isNewEventAndPresentCheck = new EventAndPresentResponse();
            history = new List<ServerBoxHistoryEvent>();
        }

        /// <summary>
        /// Empty strings stay when the box leaves the section out; an empty BoxIdentifier is
        /// skipped by the configuration check.
        /// </summary>
        [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
        public class IrasBasicBoxData
        {
            public string ConfigVersion;
            public string BoxIdentifier;

            public IrasBasicBoxData()
            {
                ConfigVersion = string.Empty;
                BoxIdentifier = string.Empty;
            }
        }
    }

    /// <summary>
    /// One event of the isNewEvent list. typ and eventcode keep the underlying types of DeviceType
    /// and Codes, so Enum.IsDefined accepts them.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ServerBoxIsNewEvent
    {
        public int id;
        public string ebene;
        public string name;
        public int notificate;
        public int bmz;
        public uint gruppe;
        public int melder;
        public ushort typ;
        public byte eventcode;

        /// <summary>
        /// A missing or non-numeric ebene gives 0.
        /// </summary>
        public int EbeneInt
        {
            get
            {
                int ret;
                int.TryParse(ebene, out ret);
                return ret;
            }
        }

        public ServerBoxIsNewEvent()
        {
            ebene = string.Empty;
            name = string.Empty;
        }
    }

    /// <summary>
    /// One layer of the header reply; an event belongs to the layer whose assoCodes contain its
    /// event code.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ServerBoxCountedLevelEvent
    {
        public int ebene;
        public string levelName;
        public List<int> assoCodes;

        public ServerBoxCountedLevelEvent()
        {
            levelName = string.Empty;
            assoCodes = new List<int>();
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ServerBoxHistoryEvent
    {
        public int id;
        /// <summary>
        /// "0" is a coming event, anything else a going one.
        /// </summary>
        public string isOutGoing;
        public string eventCodeName;
        public string dateTime;
        public string text;
        public string systemText;
        public int bmzNr;
        public uint gruppe;
        public int melder;

        public ServerBoxHistoryEvent()
        {
            isOutGoing = "0";
            eventCodeName = string.Empty;
            dateTime = string.Empty;
            text = string.Empty;
            systemText = string.Empty;
        }
    }
}
