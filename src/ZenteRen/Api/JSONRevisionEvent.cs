namespace ZenteRen.Api
{
    /// <summary>
    /// One event of a revision round (revItems). typ 242 is a control group.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONRevisionEvent
    {
        public int id;
        public string isOutGoing;
        public string dateTime;
        public string eventCodeName;
        public string text;
        public string mapKey;
        public int[] setedFlags;
        public int bmzNr;
        public uint gruppe;
        public int melder;
        public int typ;
        /// <summary>
        /// "success", "repeat" or "errors"; empty without FoxTag.
        /// </summary>
        public string FoxTagState;
        public string FoxTagErrorText;

        public JSONRevisionEvent()
        {
            isOutGoing = "0";
            text = string.Empty;
            setedFlags = new int[0];
            FoxTagState = string.Empty;
            FoxTagErrorText = string.Empty;
        }
    }

    /// <summary>
    /// One group the box holds in test mode (revTestMode).
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONRevisionElementInTest
    {
        public int bmz;
        public uint gruppe;
        public int melder;
    }
}
