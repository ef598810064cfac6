// Stand-in for the renderer bases of Xamarin.Forms.Platform.Android that the app derives from
// (ListViewRenderer, WebViewRenderer, ElementChangedEventArgs) and ExportRenderer, the called
// members only. The text device draws no native views, so nothing makes renderers; Control stays
// null.
using System;
using System.ComponentModel;
using Android.Content;

namespace Xamarin.Forms.Platform.Android
{
    public class ElementChangedEventArgs<TElement> : EventArgs where TElement : Element
    {
        public ElementChangedEventArgs(TElement oldElement, TElement newElement)
        {
            OldElement = oldElement;
            NewElement = newElement;
        }

        public TElement OldElement { get; }
        public TElement NewElement { get; }
    }

    public class ListViewRenderer
    {
        public ListViewRenderer(Context context)
        {
        }

        protected virtual void OnElementChanged(ElementChangedEventArgs<ListView> e)
        {
        }
    }

    public class WebViewRenderer
    {
        public WebViewRenderer(Context context)
        {
        }

        public global::Android.Webkit.WebView Control { get; private set; }

        protected virtual void OnElementPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
        }
    }
}

namespace Xamarin.Forms
{
    /// <summary>Names the renderer for a Forms element type; the text device makes no renderers.</summary>
    [AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
    public sealed class ExportRendererAttribute : HandlerAttribute
    {
        public ExportRendererAttribute(Type handler, Type target) : base(handler, target)
        {
        }
    }
}
