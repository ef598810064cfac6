// Stand-in for what Xamarin.Forms.Platform.Android's renderers do for the Forms element tree: mark
// every element as having a native view (IsPlatformEnabled, which Forms core needs before it
// measures and lays out) and give a page the screen as its bounds.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using Xamarin.Forms;

namespace StandIn
{
    public static class FormsPlatform
    {
        private static readonly ConditionalWeakTable<Page, object> s_watched = new ConditionalWeakTable<Page, object>();

        /// <summary>Raised on the main thread when a page in an attached tree changes its current page or detail.</summary>
        internal static event Action NavigationChanged;

        /// <summary>
        /// Makes the page's tree (and whatever is added to it later) platform-enabled and lays the
        /// page out to fill the screen, in device-independent units. Call on the main thread.
        /// </summary>
        public static void Attach(Page page)
        {
            Enable(page);
            page.DescendantAdded += (sender, e) => Enable(e.Element);
            Layout(page);
        }

        /// <summary>Lays the page out to fill the screen; a flyout takes at most 320 of the width.</summary>
        public static void Layout(Page page)
        {
            AndroidDevice device = AndroidDevice.Current;
            double width = device.WidthPixels / device.Density;
            double height = device.HeightPixels / device.Density;
            if (page is IFlyoutPageController flyout)
            {
                flyout.FlyoutBounds = new Rectangle(0, 0, Math.Min(320, width * 0.8), height);
                flyout.DetailBounds = new Rectangle(0, 0, width, height);
            }
            page.Layout(new Rectangle(0, 0, width, height));
        }

        /// <summary>
        /// The pages the user sees in the page: a navigation page's current page, a flyout
        /// page's detail (and its flyout while presented), a tabbed page's current page, each
        /// with the pages they show in turn.
        /// </summary>
        internal static List<Page> VisiblePages(Page page)
        {
            var pages = new List<Page>();
            for (; page != null; )
            {
                pages.Add(page);
                switch (page)
                {
                    case NavigationPage navigation:
                        page = navigation.CurrentPage;
                        break;
                    case FlyoutPage flyout:
                        if (flyout.IsPresented)
                            pages.AddRange(VisiblePages(flyout.Flyout));
                        page = flyout.Detail;
                        break;
                    case TabbedPage tabbed:
                        page = tabbed.CurrentPage;
                        break;
                    default:
                        page = null;
                        break;
                }
            }
            return pages;
        }

        private static void Enable(Element root)
        {
            foreach (Element element in new[] { root }.Concat(root.Descendants()))
            {
                if (element is VisualElement visual)
                    visual.IsPlatformEnabled = true;
                if (element is Page page && s_watched.TryAdd(page, null))
                    page.PropertyChanged += Page_PropertyChanged;
            }
        }

        private static void Page_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "CurrentPage" || e.PropertyName == "Detail" || e.PropertyName == "IsPresented")
                NavigationChanged?.Invoke();
        }
    }
}
