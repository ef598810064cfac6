using Xamarin.Forms;
using ZenteRen;
using XamarinTest.Controls;

namespace XamarinTest
{
    /// <summary>
    /// One row of the revision archive: name, start and stop of a round. A tap hands the
    /// RevHistoryElement to the nearest IListTap above the list (the archive control), which
    /// opens the round.
    /// </summary>
    class RevHistoryListCell : ViewCell
    {
        public RevHistoryListCell()
        {
            Label name = ListLabel("Name");
            Label start = ListLabel("StartDate");
            Label stop = ListLabel("StopDate");

            Grid grid = new Grid()
            {
                Margin = new Thickness(1),
                BackgroundColor = IrasColors.ListItemBackground,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                HeightRequest = Sizes.RevArchiveListCellHeight,
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(40, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(30, GridUnitType.Star) },
                }
            };
            grid.Children.Add(name, 0, 0);
            grid.Children.Add(start, 1, 0);
            grid.Children.Add(stop, 2, 0);
            View = grid;
        }

        /// <summary>A list text bound to the round's property of that name.</summary>
        private static Label ListLabel(string path)
        {
            Label label = new Label
            {
                FontSize = Sizes.RevArchiveListFontSize,
                VerticalTextAlignment = TextAlignment.Center,
                Margin = new Thickness(5),
                TextColor = IrasColors.ListItemTextColor
            };
            label.SetBinding(Label.TextProperty, path);
            return label;
        }

        protected override void OnTapped()
        {
            base.OnTapped();
            Element p = Parent;
            while (p != null && !(p is IListTap))
            {
                p = p.Parent;
            }
            (p as IListTap)?.ItemTapped(BindingContext);
        }
    }
}
