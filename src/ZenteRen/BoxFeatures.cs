namespace ZenteRen
{
    /// <summary>
    /// Feature flags the box sends at login ("BoxFeatures"); every flag is off until then.
    /// </summary>
    [Xamarin.Forms.Internals.Preserve(AllMembers = true)]
    public class BoxFeatures
    {
        public bool AllGroups;
        public bool AsyncDocGeneration;
        public bool CUCheckState;
        public bool Checklist;
        public bool ChecklistSign;
        public bool FoxTag;
        public bool RevisionHistory;
        public bool NORAGUIRange;
        public bool NORASingleDetectorSupport;
        public bool PrinterActive;
        public bool SepaEvent;
        public bool SepaFlags;
        public bool SupportAnsteuern;
        public bool SupportTestmode;
        public bool UseComment;
        public int isNewEventAndPresentCheckVersion;

        /// <summary>
        /// True when the box keeps finished revision rounds (archive, stop and back buttons).
        /// </summary>
        public bool HasRevisionHistory()
        {
            return RevisionHistory;
        }
    }
}
