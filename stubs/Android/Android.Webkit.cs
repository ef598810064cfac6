// Stand-in for Mono.Android's Android.Webkit.WebView and its settings (the zoom flags), the called
// members only.
namespace Android.Webkit
{
    public class WebView
    {
        internal WebView()
        {
        }

        public WebSettings Settings { get; } = new WebSettings();
    }

    public class WebSettings
    {
        public bool BuiltInZoomControls { get; set; }
        public bool DisplayZoomControls { get; set; }
    }
}
