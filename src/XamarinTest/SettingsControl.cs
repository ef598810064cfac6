/*
 * Builds a two-pane settings screen: a scrollable column of setting buttons on the left and a
 * scrollable detail pane on the right, split by a thin separator. Tapping a button marks it as the
 * only selected one. It then does one of four things: puts a newly built settings page into the
 * right pane, opens a web page, pushes the licences page, or closes the app. The detail pages are
 * stacks of field controls, and each IntSettingField slider writes its value both into Settings
 * and into the matching property of Iras.Instance as the user drags it. Each page is rebuilt from
 * the current Settings values every time its button is tapped.
 */
using ZenteRen;
using ZenteRen.IrasBasicCommon.Utility;
using System;
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.PlatformConfiguration;

namespace XamarinTest
{
    /// <summary>
    /// Root grid of the settings screen; owns the button list and the right-hand pane, which the
    /// tap handler swaps as the selection changes.
    /// </summary>
    class SettingsControl : Grid
    {
        /// <summary>
        /// Buttons in display order; filled once in the constructor per platform and read by the
        /// tap handler to update selection.
        /// </summary>
        List<SettingButton> m_settingbuttons;

        /// <summary>
        /// Right-hand detail pane whose Content is replaced on every tap, so only one settings page
        /// exists at a time.
        /// </summary>
        ScrollView m_scrollright;

        /// <summary>
        /// Builds the layout and the platform-specific button list, then shows the first button's
        /// page as the initial selection.
        /// </summary>
        public SettingsControl()
        {
            try
            {
                RowSpacing = 0;
                ColumnSpacing = 0;
                this.BackgroundColor = IrasColors.AppBackground;

                // Star columns share the width left after the 4-unit separator in a 1:2 ratio,
                // e.g. a 604-wide grid gives 200 to the list and 400 to the detail pane.
                this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) });
                this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(4, GridUnitType.Absolute) });
                this.ColumnDefinitions.Add(new ColumnDefinition() { Width = new GridLength(2, GridUnitType.Star) });

                // With a single row, the star weight of 12 only makes that row fill the whole grid
                // height.
                this.RowDefinitions.Add(new RowDefinition() { Height = new GridLength(12, GridUnitType.Star) });

                this.VerticalOptions = LayoutOptions.FillAndExpand;

                var scrolllefft = new ScrollView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };
                m_scrollright = new ScrollView() { VerticalOptions = LayoutOptions.FillAndExpand, HorizontalOptions = LayoutOptions.FillAndExpand };

                var leftstack = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(1) };

                scrolllefft.Content = leftstack;

                // Must exist before the switch adds to it and before the tap handler runs, since
                // the constructor calls the handler directly.
                m_settingbuttons = new List<SettingButton>();


                // Android gets nine buttons; UWP and iOS get six each, without Debug, Autostart
                // and AppBeenden. Any other platform gets none.
                switch (Device.RuntimePlatform)
                {
                    case Device.Android:
                        {
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_allgemein), Txt.Get(Text.AndroidStr_allgemeinsummary), SettingButton.SettingButton_e.Allgemein));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_servereinstellungen), Txt.Get(Text.AndroidStr_servereinstellungensummary_iras), SettingButton.SettingButton_e.Servereinstellungen));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_debug), Txt.Get(Text.AndroidStr_debugsummary), SettingButton.SettingButton_e.Debug));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_autostart), Txt.Get(Text.AndroidStr_autostartsummary), SettingButton.SettingButton_e.Autostart));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_informationen), Txt.Get(Text.AndroidStr_informationensummary_iras), SettingButton.SettingButton_e.Informationen));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_bedienungsanleitung), Txt.Get(Text.AndroidStr_bedienungsanleitungsummary), SettingButton.SettingButton_e.Bedienungsanleitung));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_datenschutz), Txt.Get(Text.AndroidStr_datenschutzsummary), SettingButton.SettingButton_e.Datenschutuz));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_lizenzen), Txt.Get(Text.AndroidStr_lizenzensummary), SettingButton.SettingButton_e.Lizenzen));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_appbeenden), Txt.Get(Text.AndroidStr_appbeendensummary), SettingButton.SettingButton_e.AppBeenden));
                            break;
                        }

                    // Same entries as iOS; both lists keep the Android order, minus the three
                    // Android-only entries.
                    case Device.UWP:
                        {
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_allgemein), Txt.Get(Text.AndroidStr_allgemeinsummary), SettingButton.SettingButton_e.Allgemein));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_servereinstellungen), Txt.Get(Text.AndroidStr_servereinstellungensummary_iras), SettingButton.SettingButton_e.Servereinstellungen));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_informationen), Txt.Get(Text.AndroidStr_informationensummary_iras), SettingButton.SettingButton_e.Informationen));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_bedienungsanleitung), Txt.Get(Text.AndroidStr_bedienungsanleitungsummary), SettingButton.SettingButton_e.Bedienungsanleitung));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_datenschutz), Txt.Get(Text.AndroidStr_datenschutzsummary), SettingButton.SettingButton_e.Datenschutuz));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_lizenzen), Txt.Get(Text.AndroidStr_lizenzensummary), SettingButton.SettingButton_e.Lizenzen));
                            break;
                        }

                    case Device.iOS:
                        {
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_allgemein), Txt.Get(Text.AndroidStr_allgemeinsummary), SettingButton.SettingButton_e.Allgemein));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_servereinstellungen), Txt.Get(Text.AndroidStr_servereinstellungensummary_iras), SettingButton.SettingButton_e.Servereinstellungen));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_informationen), Txt.Get(Text.AndroidStr_informationensummary_iras), SettingButton.SettingButton_e.Informationen));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_bedienungsanleitung), Txt.Get(Text.AndroidStr_bedienungsanleitungsummary), SettingButton.SettingButton_e.Bedienungsanleitung));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_datenschutz), Txt.Get(Text.AndroidStr_datenschutzsummary), SettingButton.SettingButton_e.Datenschutuz));
                            m_settingbuttons.Add(new SettingButton(Txt.Get(Text.AndroidStr_lizenzen), Txt.Get(Text.AndroidStr_lizenzensummary), SettingButton.SettingButton_e.Lizenzen));

                            break;
                        }

                    // No buttons are added here, which leaves the left list empty and skips the
                    // initial selection below.
                    default: break;
                }
                // One recognizer is shared by every button; the handler tells them apart through
                // the sender, which is the tapped view.
                TapGestureRecognizer MenueButton = new TapGestureRecognizer();
                MenueButton.Tapped += TapGestureRecognizersettings_Tapped;

                foreach (SettingButton item in m_settingbuttons)
                {
                    item.GestureRecognizers.Add(MenueButton);
                    leftstack.Children.Add(item);
                }


                // Column 0 holds the button list, column 1 the separator box stretched to the
                // 4-unit column, column 2 the detail pane.
                Children.Add(scrolllefft, 0, 0);
                Children.Add(new BoxView() { BackgroundColor = IrasColors.Seperator }, 1, 0);


                Children.Add(m_scrollright, 2, 0);


                // Guards against the empty list of unknown platforms; otherwise the first button
                // is selected and its page shown before the grid is displayed.
                if(m_settingbuttons.Count > 0)
                {
                    TapGestureRecognizersettings_Tapped(m_settingbuttons[0], EventArgs.Empty);
                }
            }
            catch (Exception e)
            {
                // The exception is logged and rethrown with its original stack, so construction
                // still fails for the caller.
                Systemtools.ConsoleWriteLine(e.ToString());
                throw;
            }
        }

        /// <summary>
        /// Handles taps on any setting button and the initial call from the constructor, which
        /// passes the first button and empty event args.
        /// </summary>
        private void TapGestureRecognizersettings_Tapped(object sender, EventArgs e)
        {
            // The sender is expected to be a SettingButton, since only those buttons carry this
            // recognizer or are passed in directly.
            SettingButton sb = sender as SettingButton;

            // All is used only for its side effect: the lambda always returns true, so every
            // button is visited and only buttons whose Setting equals the tapped one end up
            // selected.
            m_settingbuttons.All(c => { c.Selected = (sb.Setting == c.Setting); return true; });

            // A 1x1 placeholder clears the previous page first; buttons that open a URL, push a
            // page, close the app, or match no case leave this placeholder in the pane.
            m_scrollright.Content = new BoxView() { HeightRequest = 1, WidthRequest = 1 };

            // Each case either fills the detail pane with a fresh page or performs an action
            // outside it; Projektexport does nothing beyond the placeholder above.
            switch (sb.Setting)
            {
                case SettingButton.SettingButton_e.Allgemein:
                    {
                        m_scrollright.Content = new Allgemeineinstellungen();
                        break;
                    }
                case SettingButton.SettingButton_e.Servereinstellungen:
                    {
                        m_scrollright.Content = new SettingsServereinstellungen();
                        break;
                    }

                case SettingButton.SettingButton_e.Debug:
                    {
                        m_scrollright.Content = new SettingsDebug();
                        break;
                    }

                case SettingButton.SettingButton_e.Autostart:
                    {
                        m_scrollright.Content = new SettingsAutostart();
                        break;
                    }                

                // The next three cases hand a fixed address to the platform's default handler via
                // Device.OpenUri rather than showing content in the pane.
                case SettingButton.SettingButton_e.Informationen:
                    {                        
                        Device.OpenUri(new Uri("https://www.vendor.example"));
                        break;
                    }                

                case SettingButton.SettingButton_e.Bedienungsanleitung:
                    {                        
                        Device.OpenUri(new Uri("https://www.vendor.example/support/downloads/app"));
                        break;
                    }                

                case SettingButton.SettingButton_e.Datenschutuz:
                    {                        
                        Device.OpenUri(new Uri("https://www.vendor.example/app/datenschutz.html"));
                        break;
                    }

                // Licences are shown as a separate page on the main page's navigation stack;
                // PushAsync is not awaited, so the handler returns at once.
                case SettingButton.SettingButton_e.Lizenzen:
                    {
                        IRASMainPage.Instance.Navigation.PushAsync(new LicencesPage());
                        break;
                    }

                // Reachable only on Android, the only platform whose list includes this button.
                case SettingButton.SettingButton_e.AppBeenden:
                    {
                        Systemtools.CloseApp();
                        break;
                    }

                // No button with this value is created in the constructor, so this case is reached
                // only if such a button is passed in.
                case SettingButton.SettingButton_e.Projektexport:
                    {
                        break;
                    }
            }
        }
    }




#region Settings Controls

    /// <summary>
    /// Detail page with a heading, a caption and two interval sliders that use IntSettingField's
    /// default range of 1 to 60.
    /// </summary>
    public class SettingsServereinstellungen : StackLayout
    {
        public SettingsServereinstellungen()
        {
            Orientation = StackOrientation.Vertical;
            Padding = new Thickness(5);

            Children.Add(new Label() { FontAttributes = FontAttributes.Bold, Text = Txt.Get(Text.AndroidStr_servereinstellungen), Margin = new Thickness(5, 5, 0, 10), TextColor = IrasColors.GliederungselementTextcolor });

            Children.Add(new Label() { Text = Txt.Get(Text.AndroidStr_server), Margin = new Thickness(5, 5, 0, 5), TextColor = IrasColors.GliederungselementTextcolor });

            // Each slider starts at the stored value and, when moved, writes back to Settings and
            // Iras.Instance via the matching SettingVal_e case.
            IntSettingField vordergrund = new IntSettingField(Txt.Get(Text.AndroidStr_vordergrundupdateintervall), Settings.VordergrundUpdateIntervall, Settings.SettingVal_e.VordergrundUpdateIntervall);
            Children.Add(vordergrund);

            IntSettingField hintergrund = new IntSettingField(Txt.Get(Text.AndroidStr_hintergrundupdateintervall), Settings.HintergrundUpdateIntervall, Settings.SettingVal_e.HintergrundUpdateIntervall);
            Children.Add(hintergrund);
        }
    }


    /// <summary>
    /// General settings page; its field order sets the display order, and the FAT field is only
    /// present on non-phone devices.
    /// </summary>
    public class Allgemeineinstellungen : StackLayout
    {
        public Allgemeineinstellungen()
        {
            Orientation = StackOrientation.Vertical;
            Padding = new Thickness(5);

            Children.Add(new Label() { FontAttributes = FontAttributes.Bold, Text = Txt.Get(Text.AndroidStr_allgemein), Margin = new Thickness(5, 5, 0, 10), TextColor = IrasColors.GliederungselementTextcolor });

            // Overrides the default slider range to 15 to 300 for the idle timer.
            IntSettingField idletimer = new IntSettingField(Txt.Get(Text.AndroidStr_idletimer), Settings.IdleTimer, Settings.SettingVal_e.IdleTimerIntervall, 15, 300);
            Children.Add(idletimer);

            // Range 1 to 1000; the SettingVal_e value OverwieStepCount is the one IntSettingField
            // maps to Settings.OverviewItemsPerStep.
            IntSettingField overviewItemsPerStep = new IntSettingField("Übersichtselemente pro Schritt", Settings.OverviewItemsPerStep, Settings.SettingVal_e.OverwieStepCount, 1, 1000);
            Children.Add(overviewItemsPerStep);

            BoolSettingField projectpopout = new BoolSettingField(Txt.Get(Text.AndroidStr_projectpopout), Txt.Get(Text.AndroidStr_projectpopoutDetail),Settings.ProjectPopout, Settings.SettingVal_e.ProjectPopout);
            Children.Add(projectpopout);

            // Device.Idiom covers tablets, desktops and other idioms, so every device type except
            // Phone gets this field.
            if (Device.Idiom != TargetIdiom.Phone)
            {
                var showFatAtStart = new BoolSettingField("FAT als Standardebene", "Die App springt nach Inaktivität und beim Start auf das FAT als Standardebene.", Settings.ShowFAT, Settings.SettingVal_e.ShowFAT);
                Children.Add(showFatAtStart);
            }


            // Theme and language fields receive the current Settings values plus their
            // SettingVal_e keys; how they store the choice is left to SelectDialogSettingField.
            SelectDialogSettingField theme = new SelectDialogSettingField(Txt.Get(Text.Theme), Settings.Theme, Settings.SettingVal_e.Theme);
            Children.Add(theme);



            SelectDialogSettingField sprache = new SelectDialogSettingField(Txt.Get(Text.Sprache), Settings.Sprache, Settings.SettingVal_e.Sprache);
            Children.Add(sprache);


            BoolSettingField PushOnForeground = new BoolSettingField(Txt.Get(Text.SettingPushOnForeground), Txt.Get(Text.SettingPushOnForegroundDetail), Settings.ShowPushOnForeground, Settings.SettingVal_e.PushOnForeground);
            Children.Add(PushOnForeground);
        }
    }

    /// <summary>
    /// Autostart page; the toggle is driven by a tap recognizer on the whole BoolSettingField
    /// rather than by anything inside this class.
    /// </summary>
    public class SettingsAutostart : StackLayout
    {
        public SettingsAutostart()
        {
            Orientation = StackOrientation.Vertical;
            Padding = new Thickness(5);

            Children.Add(new Label() { FontAttributes = FontAttributes.Bold, Text = Txt.Get(Text.AndroidStr_autostarttitle), Margin = new Thickness(5, 5, 0, 10), TextColor = IrasColors.GliederungselementTextcolor });

            Children.Add(new Label() { Text = Txt.Get(Text.AndroidStr_autostarttitle), Margin = new Thickness(5, 5, 0, 5), TextColor = IrasColors.GliederungselementTextcolor });

            // Built from the stored Settings.Autostart value each time the page is created.
            BoolSettingField autostart = new BoolSettingField(Txt.Get(Text.AndroidStr_automatischerstartderapp), Txt.Get(Text.AndroidStr_automatischappmitgeraetstarten), Settings.Autostart, Settings.SettingVal_e.Autostart);

            TapGestureRecognizer AutostartPressedGestureRecognizer = new TapGestureRecognizer();
            AutostartPressedGestureRecognizer.Tapped += TapGestureRecognizerautostart_Tapped;

            autostart.GestureRecognizers.Add(AutostartPressedGestureRecognizer);
            Children.Add(autostart);
        }

        /// <summary>
        /// Sender is the BoolSettingField the recognizer was attached to, so Toggle is called on
        /// that field.
        /// </summary>
        private void TapGestureRecognizerautostart_Tapped(object sender, EventArgs e)
        {
            (sender as BoolSettingField).Toggle();
        }
    }

    /// <summary>
    /// Debug page, built the same way as the autostart page: a heading, a caption and one
    /// tap-toggled BoolSettingField.
    /// </summary>
    public class SettingsDebug : StackLayout
    {
        public SettingsDebug()
        {
            Orientation = StackOrientation.Vertical;
            Padding = new Thickness(5);

            Children.Add(new Label() { FontAttributes = FontAttributes.Bold, Text = Txt.Get(Text.AndroidStr_debug), Margin = new Thickness(5, 5, 0, 10), TextColor = IrasColors.GliederungselementTextcolor });

            Children.Add(new Label() { Text = Txt.Get(Text.AndroidStr_debuginformationen), Margin = new Thickness(5, 5, 0, 5), TextColor = IrasColors.GliederungselementTextcolor });

            // Reflects the current Settings.Debug value; a tap calls Toggle through the recognizer
            // below.
            BoolSettingField debug = new BoolSettingField(Txt.Get(Text.AndroidStr_debugausgabenindatei), Txt.Get(Text.AndroidStr_schaltetdebugausgabefrei), Settings.Debug, Settings.SettingVal_e.Debug);

            TapGestureRecognizer DebugPressedGestureRecognizer = new TapGestureRecognizer();
            DebugPressedGestureRecognizer.Tapped += TapGestureRecognizerdebug_Tapped;

            debug.GestureRecognizers.Add(DebugPressedGestureRecognizer);
            Children.Add(debug);
        }

        private void TapGestureRecognizerdebug_Tapped(object sender, EventArgs e)
        {
            (sender as BoolSettingField).Toggle();
        }
    }

    /// <summary>
    /// Labelled slider for an integer setting that shows the rounded value under the slider and
    /// stores each change immediately.
    /// </summary>
    public class IntSettingField : StackLayout
    {
        /// <summary>
        /// Value label kept so the change handler can update it.
        /// </summary>
        Label m_lblval;

        /// <summary>
        /// Key that selects which Settings property and Iras.Instance property the handler writes.
        /// </summary>
        Settings.SettingVal_e m_setting;

        /// <summary>
        /// Defaults give a 1 to 60 range when callers pass no bounds, as the server interval fields
        /// do.
        /// </summary>
        public IntSettingField(string _txtoben, int _val, Settings.SettingVal_e _setting, int _min = 1, int _max = 60)
        {
            BackgroundColor = IrasColors.GliederungselementBackground;

            m_setting = _setting;
            Children.Add(new Label() { Text = _txtoben, Margin = new Thickness(5, 0, 0, 0), TextColor = IrasColors.GliederungselementTextcolor });

            // Maximum is assigned before Minimum, so starting from the default 0 to 1 range,
            // Minimum never exceeds Maximum during setup, e.g. a Minimum of 15 against a Maximum
            // still at 1.
            Slider sl = new Slider() { Maximum = _max, Minimum = _min, Value = _val, Margin = new Thickness(5, 0, 0, 0) };
            Children.Add(sl);
            // Subscribed after Value is set, so building the control does not write the initial
            // value back into the settings.
            sl.ValueChanged += Sl_ValueChanged;

            // Starts with the raw passed value; later updates show the rounded slider value
            // instead.
            m_lblval = new Label() { Text = _val.ToString(), TextColor = IrasColors.SubTextColor, Margin = new Thickness(5, 0, 0, 0) };

            Children.Add(m_lblval);
        }

        /// <summary>
        /// Runs on every slider movement, so the setting and the running instance are updated
        /// continuously while dragging, not only on release.
        /// </summary>
        private void Sl_ValueChanged(object sender, ValueChangedEventArgs e)
        {
            // Math.Round rounds midpoints to even by default, so 2.5 shows as 2 and 3.5 as 4; the
            // same rounding is used for the stored value.
            m_lblval.Text = Math.Round((sender as Slider).Value, 0).ToString();

            // Each handled key writes Settings first and then copies that stored value into
            // Iras.Instance, so both hold the same integer.
            switch (m_setting)
            {
                case Settings.SettingVal_e.VordergrundUpdateIntervall:
                {
                    // Example: a slider value of 12.6 rounds to 13, which is stored and applied as
                    // the foreground interval.
                    Settings.VordergrundUpdateIntervall = (int)Math.Round((sender as Slider).Value, 0);
                    Iras.Instance.ForegroundUpdateInterval = Settings.VordergrundUpdateIntervall;
                    break;
                }

                case Settings.SettingVal_e.HintergrundUpdateIntervall:
                {
                    Settings.HintergrundUpdateIntervall = (int)Math.Round((sender as Slider).Value, 0);
                    Iras.Instance.BackgroundUpdateInterval = Settings.HintergrundUpdateIntervall;
                    break;
                }

                case Settings.SettingVal_e.IdleTimerIntervall:
                {
                    Settings.IdleTimer = (int)Math.Round((sender as Slider).Value, 0);
                    Iras.Instance.IdleTimer = Settings.IdleTimer;
                    break;
                }

                case Settings.SettingVal_e.OverwieStepCount:
                {
                    Settings.OverviewItemsPerStep = (int)Math.Round((sender as Slider).Value, 0);
                    Iras.Instance.OverviewItemsPerStep = Settings.OverviewItemsPerStep;
                    break;
                }

                // Keys without a slider mapping, including Debug and Autostart, change only the
                // label and store nothing.
                case Settings.SettingVal_e.Debug:
                {
                    break;
                }

                case Settings.SettingVal_e.Autostart:
                {
                    break;
                }


                default: break;
            }


        }
    }
#endregion
}
