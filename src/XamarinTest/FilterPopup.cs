/*
 * Shows a modal popup where the user picks the time range of an export filter, and records how the
 * popup was closed. Three quick buttons either write a fixed range into Filter.TimeArea or reveal
 * date pickers and a commit button. Each button that closes the popup first pops it through
 * PopupNavigation and only then sets Result, which the constructor sets to Pending. If building
 * the layout throws, the popup shows a single error label instead.
 */
using ZenteRen;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using Xamarin.Forms;




namespace XamarinTest
{
    public class FilterPopup : PopupPage, IDialogResult
    {
        public ZenteRen.Api.ExportFilter Filter { get; private set; }
        public string Ort { get; private set; }
        public string Sign { get; private set; }
        public DialogResult_e Result { get; private set; }

        private DatePicker m_dpFrom;
        private DatePicker m_dpTo;

        /// <summary>
        /// Controls for a custom range. They are built in the constructor but kept out of the
        /// layout until Custom_Clicked moves them in. The list is then emptied, so a second tap
        /// inserts nothing.
        /// </summary>
        private List<View> m_customcontrols;

        /// <summary>
        /// Root column of the popup. The cancel button stays its last child, so controls inserted
        /// by Custom_Clicked appear above it.
        /// </summary>
        private StackLayout  m_contentsl;

        public FilterPopup(ZenteRen.Api.ExportFilter _filter)
        {
            try
            {


            Filter = _filter;
                IsAnimationEnabled = false;
                // Background taps do not close the popup, so it can only be left through a button,
                // and each button sets Result.
                CloseWhenBackgroundIsClicked = false;

                WidthRequest = 500;
                Result = DialogResult_e.Pending;


                m_customcontrols = new List<View>();

                m_contentsl = new StackLayout()
                {
                    BackgroundColor = IrasColors.GliederungselementBackground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                    WidthRequest = 500,
                };

                var grid = new Grid() { RowSpacing = 0, ColumnSpacing = 3 };
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                grid.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) });
                Button todaybtn = new Button { BackgroundColor = IrasColors.ButtonColor, Text = "Heute", TextColor = IrasColors.ButtonTextColor };
                Button allbtn = new Button { BackgroundColor = IrasColors.ButtonColor, Text = "Alle", TextColor = IrasColors.ButtonTextColor };
                Button custombtn = new Button { BackgroundColor = IrasColors.ButtonColor, Text = "Beliebig", TextColor = IrasColors.ButtonTextColor };
                custombtn.Clicked += Custom_Clicked;
                todaybtn.Clicked += Today_Clicked;
                allbtn.Clicked += All_Clicked;
                grid.Children.Add(todaybtn, 0, 0);
                grid.Children.Add(allbtn, 1, 0);
                grid.Children.Add(custombtn, 2, 0);
                m_contentsl.Children.Add(grid);


                m_customcontrols.Add(new Label { TextColor = IrasColors.GliederungselementTextcolor, Text = "Von" });
                m_customcontrols.Add(m_dpFrom = new DatePicker() { BackgroundColor = IrasColors.TextBoxBackground, TextColor = IrasColors.TextBoxText });
                m_customcontrols.Add(new Label { TextColor = IrasColors.GliederungselementTextcolor, Text = "Bis" });
                m_customcontrols.Add(m_dpTo = new DatePicker() { BackgroundColor = IrasColors.TextBoxBackground, TextColor = IrasColors.TextBoxText });
                var btnclose = new Button { BackgroundColor = IrasColors.ButtonColor, Text = Txt.Get(Text.Abbrechen), TextColor = IrasColors.ButtonTextColor };
                btnclose.Clicked += Close_Clicked;
                var btncommit = new Button { BackgroundColor = IrasColors.ButtonColor, Text = Txt.Get(Text.Uebernehmen), TextColor = IrasColors.ButtonTextColor };
                btncommit.Clicked += Save_Clicked;
                // Only the commit button joins the hidden controls. The cancel button is added
                // straight to the layout, so it is visible from the start and ends up as the last
                // child.
                m_customcontrols.Add(btncommit);

                m_contentsl.Children.Add(btnclose);

                this.Content = m_contentsl;
            }
            catch
            {
                // Any exception while building the layout lands here. The fallback has no buttons,
                // so nothing in this class changes Result afterwards.
                var fallbackLayout = new StackLayout()
                {
                    BackgroundColor = IrasColors.GliederungselementBackground,
                    VerticalOptions = LayoutOptions.Center,
                    HorizontalOptions = LayoutOptions.Center,
                    Padding = 20,
                };
                fallbackLayout.Children.Add(new Label { TextColor = IrasColors.GliederungselementTextcolor, Text=Txt.Get(Text.HelpPopupError)});
                this.Content = fallbackLayout;
            }
            
        }






        private async void All_Clicked(object sender, EventArgs e)
        {
            Filter.TimeArea.From = "";
            Filter.TimeArea.To = "";
            try
            {
                // An exception from PopAsync is swallowed, so Result is still set to Success even
                // when the pop fails.
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch
            {

            }

            Result = DialogResult_e.Success;
        }

        private async void Today_Clicked(object sender, EventArgs e)
        {
            // Covers the whole current local day. The date comes from DateTime.Now and the times
            // are appended as literal text, so From has the form yyyy-MM-dd 0:00:00 and To has the
            // form yyyy-MM-dd 23:59:59.
            Filter.TimeArea.From = DateTime.Now.ToString("yyyy-MM-dd") + " 0:00:00";
            Filter.TimeArea.To = DateTime.Now.ToString("yyyy-MM-dd") + " 23:59:59";
            try
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch
            {

            }

            Result = DialogResult_e.Success;
        }

        private void Custom_Clicked(object sender, EventArgs e)
        {
            // Each control is inserted just before the last child, the cancel button. Starting
            // from [grid, cancel], "Von" goes to index 1, the From picker to index 2, and so on.
            // The result is [grid, Von, From, Bis, To, commit, cancel], with the controls kept in
            // list order.
            foreach (var ctrl in m_customcontrols)
                m_contentsl.Children.Insert(m_contentsl.Children.Count - 1, ctrl);
            m_customcontrols.Clear();

        }

        public static void CopyStream(System.IO.Stream input, System.IO.Stream output)
        {
            byte[] buffer = new byte[16 * 1024];
            int len;
            while ((len = input.Read(buffer, 0, buffer.Length)) > 0)
            {
                output.Write(buffer, 0, len);
            }
        }

        private async void Save_Clicked(object sender, EventArgs e)
        {
            // Only the date part of each picker is used, padded to the start and end of the day as
            // in Today_Clicked. The two pickers are read independently, so a To date earlier than
            // From is written unchanged.
            Filter.TimeArea.From = m_dpFrom.Date.ToString("yyyy-MM-dd") + " 0:00:00";
            Filter.TimeArea.To = m_dpTo.Date.ToString("yyyy-MM-dd") + " 23:59:59";
            try
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch
            {

            }

            Result = DialogResult_e.Success;
        }

        private async void Close_Clicked(object sender, EventArgs e)
        {
            try
            {
                await PopupNavigation.Instance.PopAsync(true);
            }
            catch
            {

            }
            // Abort leaves Filter.TimeArea exactly as it was passed in.
            Result = DialogResult_e.Abort;
        }
    }
}
