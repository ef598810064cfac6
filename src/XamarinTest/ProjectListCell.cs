/*
 * A list cell that shows one project as a grid of three fixed-height rows and five columns. Each
 * child binds by property name to the cell's BindingContext: the name to Text, the switch to
 * FocusOnAlarm (two-way), the visibility of the switch and its caption to ShowFocusOnNotification,
 * and the images and backgrounds to the image and colour properties. Tapping the settings icon
 * makes the bound project the active one and pushes its settings page, and the icon's IsBusy flag
 * blocks repeated taps while that push runs.
 */
using System;
using System.Diagnostics;

using ZenteRen;
using ZenteRen.Api;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using XamarinTest;
using XamarinTest.Controls;

namespace XamarinTest
{
    class ProjectListCell : ViewCell
    {
        ImgSpinCointainer m_projsettings;

        public ProjectListCell()
        {
            Grid g = new Grid
            {
                Margin = new Thickness(2),
                Padding = new Thickness(0),
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                BackgroundColor = Color.Transparent,
                ColumnSpacing = 0,
                RowSpacing = 0

            };
            // Every row has the same absolute height, so the cell's height does not depend on its
            // content.
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Sizes.DrawerLineHeight, GridUnitType.Absolute) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Sizes.DrawerLineHeight, GridUnitType.Absolute) });
            g.RowDefinitions.Add(new RowDefinition { Height = new GridLength(Sizes.DrawerLineHeight, GridUnitType.Absolute) });
            // The first two columns have fixed icon widths, and the last three split the remaining
            // width equally.
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Sizes.DrawerIconType, GridUnitType.Absolute) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(Sizes.DrawerIconSettings, GridUnitType.Absolute) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
            g.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

            m_projsettings = new ImgSpinCointainer(100) { Source = App.GetResourceIMG("settings.png") };
            TapGestureRecognizer tapGesture = new TapGestureRecognizer();
            tapGesture.Tapped += TapGestureRecognizer_Tapped;
            m_projsettings.GestureRecognizers.Add(tapGesture);

            var name = new Label { FontSize = Sizes.DrawerNameTextSize, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(0), TextColor = IrasColors.ProjectMenuTextColor };
            name.SetBinding(Label.TextProperty, "Text");
            var control = new Xamarin.Forms.Switch { Scale = Sizes.DrawerSwitchScale };
            // The binding is two-way, so toggling the switch writes FocusOnAlarm back to the bound
            // project.
            control.SetBinding(Xamarin.Forms.Switch.IsToggledProperty, "FocusOnAlarm", BindingMode.TwoWay);
            // The switch and its caption bind to the same ShowFocusOnNotification property, so
            // they appear and disappear together.
            control.SetBinding(Xamarin.Forms.Switch.IsVisibleProperty, "ShowFocusOnNotification");
            var AlarmOnFocus = new Label { Text = Txt.Get(Text.ProjectListItemVordergrundBeiNotification), FontSize = Sizes.DrawerFocusTextSize, HorizontalTextAlignment = TextAlignment.Start, VerticalTextAlignment = TextAlignment.Center, Margin = new Thickness(0), TextColor = IrasColors.ProjectMenuTextColor };
            AlarmOnFocus.SetBinding(Label.IsVisibleProperty, "ShowFocusOnNotification");

            g.SetBinding(Grid.BackgroundColorProperty, "BackgroundColor");
            var imgExpandState = new ImageClassUsed();
            imgExpandState.SetBinding(ImageClassUsed.SourceProperty, "ExpandstateImg");
            var imgRed = new ImageClassUsed { Margin = new Thickness(0) };
            imgRed.SetBinding(ImageClassUsed.SourceProperty, "RedImg");
            var imgYellow = new ImageClassUsed { Margin = new Thickness(0) };
            imgYellow.SetBinding(ImageClassUsed.SourceProperty, "YellowImg");
            var imgGreen = new ImageClassUsed { Margin = new Thickness(0) };
            imgGreen.SetBinding(ImageClassUsed.SourceProperty, "GreenImg");

            // The traffic-light images take the same bound BackgroundColor as the grid, so they
            // blend into the row colour.
            imgRed.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            imgYellow.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");
            imgGreen.SetBinding(VisualElement.BackgroundColorProperty, "BackgroundColor");

            // The post-increments on row move placement downward. The expand image goes in row 0;
            // the settings icon and the switch share row 1; the caption, the name and the red
            // image start in row 2; yellow and green follow in the next rows.
            int row = 0;

            // Using GridExtension's order: row 0, column 0, rowspan 1, columnspan 3. Row becomes 1
            // afterwards.
            g.CreateHelper(imgExpandState, "ProjSettingsImgBox", row++, 0, 1, 3);
            g.CreateHelper(m_projsettings, "projSettingsIcon", row, 0, 1, 2);
            g.CreateHelper(control, "projSettingsFocusOnAlarm", row, 2, 1, 1);
            row++;
            // AddChild takes row then column. Both are 2 here, so the caption sits at row 2,
            // column 2, and spans three columns to the right edge.
            g.AddChild(AlarmOnFocus, 2, row, 1, 3);
            g.CreateHelper(name, "projSettingsName", row, 0, 3, 1);
            g.CreateHelper(imgRed, "projSettingsImgRed", row++, 1, 1, 1);
            g.CreateHelper(imgYellow, "ProjSettingsImgYellow", row++, 1, 1, 1);
            g.CreateHelper(imgGreen, "ProjSettingsImgGreen", row++, 1, 1, 1);
            this.View = g;
        }

        /// <summary>
        /// This is an async void event handler, so the gesture recognizer cannot await it. The
        /// IsBusy check is the only guard against overlapping taps.
        /// </summary>
        async void TapGestureRecognizer_Tapped(object sender, EventArgs e)
        {
            // A tap that arrives while a push is still running finds IsBusy set and is ignored.
            if (!m_projsettings.IsBusy)
            {
                m_projsettings.IsBusy = true;
                // The as-cast gives null when the BindingContext is not an IrasProject. That null
                // then goes to both ActiveProject and the page.
                Iras.Instance.ActiveProject = (BindingContext as IrasProject);
                var page = new ProjectSettingsPage(IRASMainPage.Instance, BindingContext as IrasProject);
                await IRASMainPage.Instance.Navigation.PushAsync(page);

                // The flag is cleared only after the push has completed, which makes the icon
                // tappable again.
                m_projsettings.IsBusy = false;
            }
        }
    }
}
