namespace ZenteRen.Api
{
    /// <summary>
    /// Details of one event. text[0..2] are the FAT lines (api 11 and up); gruppe, melder, bmzNr
    /// and typ are re-read by api versions below 12. AddDocuments is a JSON string of
    /// AddDocument objects, RelDocuments one such object.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class JSONEventDetails
    {
        public string systemText;
        public string eventCodeName;
        public string mapKey;
        public string pathName;
        public string freeText;
        public string firstLine;
        public string camLink;
        public string time;
        public string date;
        public string RelDocuments;
        public string AddDocuments;
        public int LoopNumber;
        public int DeviceAddress;
        public int NotifierBMZNumber;
        public string gruppe;
        public string melder;
        public string bmzNr;
        public string typ;
        public string[] text;

        public JSONEventDetails()
        {
            systemText = string.Empty;
            camLink = string.Empty;
            text = new string[0];
        }
    }

    /// <summary>
    /// An additional document of an element; DocGroup is the label offered to the user.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class AddDocument
    {
        public string DocGroup;
        public string DocID;
        public string DocName;
        public string MimeType;

        public AddDocument()
        {
            DocGroup = string.Empty;
            DocName = string.Empty;
            MimeType = string.Empty;
        }
    }
}
