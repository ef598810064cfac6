using Xamarin.Forms;
using XamarinTest.Controls;
using ZenteRen;

namespace XamarinTest
{
    /// <summary>
    /// Row of the event list for an EventItem: the event's summary text on a background that
    /// marks the selected event. Taps are handled by the list (ItemTapped).
    /// </summary>
    class EventListCell : ViewCell
    {
        public EventListCell()
        {
            Label text = new Label
            {
                FontSize = Sizes.EventListFontSize,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.TailTruncation,
                Margin = new Thickness(5, 0, 5, 0),
                TextColor = IrasColors.ListItemTextColor
            };
            text.SetBinding(Label.TextProperty, "BaseObject.SummaryText");

            Grid g = new Grid
            {
                Margin = new Thickness(1),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand
            };
            g.SetBinding(VisualElement.BackgroundColorProperty, new Binding("BackgroundColor"));
            g.Children.Add(text, 0, 0);

            this.View = g;
        }
    }
}
