/*
 * Data shapes exchanged with the server: a combined poll response with new and present events plus
 * revision, secure, document, tag-scan and system state, and the button, rights, revision and
 * configuration types used beside it. Constructors give fields defaults so an instance is usable
 * without every member filled in. The Preserve attribute keeps all members through the linker, so
 * members reached only by reflection survive.
 */
using System.Collections.Generic;

namespace ZenteRen.Api
{
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class EventAndPresentResponse
    {
        public List<ServerBoxIsNewEvent> isNewEvent { get; set; }

        public List<int> presentEvents { get; set; }

        public RevisionState revisionState;

        public SecureState secureState;

        public Gen_Docs GenDocs;

        public FoxTag FoxTagState;

        public SysState sysState;

        public EventAndPresentResponse()
        {
            isNewEvent = new List<ServerBoxIsNewEvent>();
            presentEvents = new List<int>();
            // revisionState starts at -1 and Secure at false; sysState is not created here and
            // stays null until assigned.
            revisionState = new RevisionState() { revisionState = -1 };
            secureState = new SecureState() { Secure = false };
            GenDocs = new Gen_Docs();
            FoxTagState = new FoxTag();
        }

        public class RevisionState
        {
            public int revisionState;
        }

        public class SecureState
        {
            public bool Secure;
        }

        public class Gen_Docs
        {
            public int lastid;
            public int count;
        }

        public class FoxTag
        {
            //AllTagScan Status; 0- ScanOk | 1 - TagsGefunden/NochNichtLesbar | 2 - Scan | 3 - FehlerBeim Scan
            public int State;
            //JobNummer bei Tag1
            public string JobNumber;
            //JobBezeichnung bei Tag1
            public string JobLabel;

            public FoxTag()
            {
                // A fresh tag state is 0 with empty job texts rather than null.
                JobNumber = "";
                JobLabel = "";
                State = 0;
            }
        }
        public class SysState
        {
            public int AkkuState;
            public int PowerState;
            public int KeyState;
            public int LTELevel;


            public SysState()
            {
                AkkuState = 0;
                PowerState = 0;
                KeyState = 0;
                LTELevel = 0;
            }
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class FBFButton
    {
        public int buttonID;
        public FBFCellID_e id;
        public int typ;
        public string name;
        public int led;
        public int ledColor;
        public int buttonLedColor;
        public int active;

        public FBFButton()
        {
            name = string.Empty;
        }

        internal ButtonTyp_e ETyp
        {
            get
            {
                // A typ with no member in ButtonTyp_e reads as KeinButton; the setter stores the
                // raw int unchecked.
                if (typeof(ButtonTyp_e).IsEnumDefined(typ))
                {
                    return (ButtonTyp_e)typ;
                }

                return ButtonTyp_e.KeinButton;
            }
            set => typ = (int)value;
        }

        internal LedColor_e ELedColor
        {
            get
            {
                // Same fallback as ETyp: an undefined ledColor reads as Schwarz, and
                // EButtonLedColor does the same for buttonLedColor.
                if (typeof(LedColor_e).IsEnumDefined(ledColor))
                {
                    return (LedColor_e)ledColor;
                }

                return LedColor_e.Schwarz;
            }
            set => ledColor = (int)value;
        }

        internal LedColor_e EButtonLedColor
        {
            get
            {
                if (typeof(LedColor_e).IsEnumDefined(buttonLedColor))
                {
                    return (LedColor_e)buttonLedColor;
                }

                return LedColor_e.Schwarz;
            }
            set => buttonLedColor = (int)value;
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class FBFConfig
    {
        public int active;
        public string name;
        public int FBFFunctionComServer;

        public List<FBFButton> buttons;

        public FBFConfig()
        {
            name = string.Empty;
            // buttons starts as an empty list, so a config without buttons iterates as empty;
            // FBFFunctionComServer defaults to 1.
            buttons = new List<FBFButton>();
            FBFFunctionComServer = 1;
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class RightConfig
    {
        public bool isAllowed;
        public bool isWriteable;

        /// <summary>
        /// Standard Konstructor <see cref="RightConfig"/>
        /// </summary>
        public RightConfig()
        {
            // By default access is not allowed but the right is marked writeable.
            isAllowed = false;
            isWriteable = true;
        }
    }

    public class ChallangeResponseData
    {
        public string pubKey;
    }


    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class RevisionRequestResult
    {
        public JSONRevisionRequestData Data;
        public int Mode;

        public RevisionRequestResult(JSONRevisionRequestData _data, int _mode)
        {
            // Neither argument is checked, so Data may be null.
            Data = _data;
            Mode = _mode;
        }
    }

    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class RevisionModeContainer
    {
        public int RevisionMode;

        public RevisionModeContainer()
        {
            RevisionMode = 0;
        }
    }
}
