namespace XamarinTest
{
    /// <summary>
    /// Per-row switches that decide which input buttons of a table row are shown.
    /// </summary>
    public class Config
    {
        public bool showvalue { get; set; }

        //soll der comment-button angezeigt werden
        public bool showcomment { get; set; }

        //soll der result-button angezeigt werden
        public bool showresult { get; set; }
    }
}
