namespace ZenteRen.Api
{
    /// <summary>
    /// One element of the overview list; a single element with orderID 0 marks the end. A null
    /// mapKey means no route card.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class ServerBoxOverviewElement
    {
        public int orderID;
        public string buttonName;
        public string mapKey;
        public string pathName;
        public string AddDocuments;
        public string RelDocuments;
        public string webCamID;
        public string link;
        public int bmz;
        public uint gruppe;
        public int melder;
        public int loopnumber;
        public int NotifierBMZNumber;
        public int deviceaddress;
        public int devicetype;
    }
}
