/*
 * Builds a page with a running blue activity indicator and a centered, word-wrapped blue label
 * over a half-transparent gray box that fills the page.
 */
using Xamarin.Forms;

namespace FormsShared.XamarinForms
{
    class spinntest: ContentPage
    {

        public spinntest()
        {
            ActivityIndicator ai = new ActivityIndicator();
            ai.Color = Color.Blue;
            Label lb = new Label()
            {
                LineBreakMode = LineBreakMode.WordWrap,
                HorizontalTextAlignment = Xamarin.Forms.TextAlignment.Center,
                VerticalTextAlignment = Xamarin.Forms.TextAlignment.Center
            };
            lb.TextColor = Color.Blue;
            lb.FontSize = ZenteRen.XamarinFormCommon.LargeFont.FontSize;
            lb.IsVisible = true;
            BoxView bv1 = new BoxView() { BackgroundColor = new Color(0.5, 0.5, 0.5, 0.5),IsVisible=true};

            AbsoluteLayout aLayout = new AbsoluteLayout();
            // With AbsoluteLayoutFlags.All the rectangle values are fractions of the page: 0,0,1,1
            // covers it fully, and children added later are drawn on top, so the box stays
            // underneath.
            aLayout.Children.Add(bv1, new Rectangle(0, 0, 1, 1), AbsoluteLayoutFlags.All);
            // The indicator is centered and takes half the page's width and height; the label
            // below is centered at 40% width and 10% height.
            aLayout.Children.Add(ai, new Rectangle(0.5, 0.5, 0.5, 0.5), AbsoluteLayoutFlags.All);
            aLayout.Children.Add(lb, new Rectangle(0.5, 0.5, 0.4, 0.1), AbsoluteLayoutFlags.All);
            ai.IsVisible = true;
            ai.IsRunning = true;
                
            Content= aLayout;
        }
    }
}
