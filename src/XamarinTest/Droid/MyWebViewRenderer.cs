/*
 * An Android renderer registered for every Xamarin.Forms WebView. On each element property change,
 * once a native control exists, it turns on built-in zoom and its on-screen controls before the
 * base handling runs.
 */
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Android.Content;
using XamarinTest.Droid;
using System.ComponentModel;

[assembly: ExportRenderer(typeof(WebView), typeof(MyWebViewRenderer))]
namespace XamarinTest.Droid
{
	public class MyWebViewRenderer : WebViewRenderer
	{
		public MyWebViewRenderer(Context context) : base(context) {  }

		protected override void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if (Control != null)
			{
				Control.Settings.BuiltInZoomControls = true;
				Control.Settings.DisplayZoomControls = true;
			}
			base.OnElementPropertyChanged(sender, e);
		}
	}
}
