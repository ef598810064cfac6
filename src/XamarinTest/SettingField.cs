/*
 * Builds two kinds of settings rows. BoolSettingField pairs a title and subtitle with a switch;
 * each toggle, whether from the user or from Toggle(), is written to the static Settings property
 * that its setting value selects and, in most cases, copied onto ZenteRen.Iras.Instance.
 * SelectDialogSettingField shows a title over the current value. Tapping it opens an action sheet
 * through SettingsPage.Instance, so that page must already be constructed. A listed choice is then
 * stored and followed by a restart notice.
 */
using System;
using Xamarin.Forms;

namespace XamarinTest
{
	public class BoolSettingField : Grid
	{
		private Settings.SettingVal_e m_setting;
		private Switch m_switch;

		public BoolSettingField(string _txtoben, string _txtunten, bool _val, Settings.SettingVal_e _setting)
		{
			BackgroundColor = ZenteRen.IrasColors.GliederungselementBackground;
			m_setting = _setting;
			RowSpacing = 0;
			ColumnSpacing = 0;
			HeightRequest = 60;

			// The 3:1 column split gives the labels three quarters of the width. The two equal
			// star rows split the 60-unit height into 30 each, and the switch sits beside the
			// subtitle in the bottom-right cell.
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(3, GridUnitType.Star) });
			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });

			VerticalOptions = LayoutOptions.Start;
			Children.Add(new Label() { Text = _txtoben, FontAttributes=FontAttributes.Bold, TextColor = ZenteRen.IrasColors.GliederungselementTextcolor, Margin = new Thickness(5, 0, 0, 0) }, 0, 0);
			Children.Add(new Label() { Text = _txtunten, TextColor = ZenteRen.IrasColors.SubTextColor, Margin = new Thickness(5, 0, 0, 0) }, 0, 1);
			m_switch = new Switch() { IsToggled=_val, Margin = new Thickness(5, 0, 0, 0) };
			Children.Add(m_switch, 1, 1);
			// The handler is attached after IsToggled is set from _val, so the initial value is
			// not written back to Settings.
			m_switch.Toggled += Sw_Toggled;
		}

		public void Toggle()
		{
			// Changing IsToggled raises Toggled, so this runs Sw_Toggled just as a user tap would.
			m_switch.IsToggled = !m_switch.IsToggled;
		}

		private void Sw_Toggled(object sender, ToggledEventArgs e)
		{
			// Setting values without a case here leave the toggle unsaved. Autostart is only
			// stored in Settings; the other cases also push the value to the shared instance.
			switch(m_setting)
			{
				case Settings.SettingVal_e.Debug:
					Settings.Debug = (sender as Switch).IsToggled;
					ZenteRen.Iras.Instance.Debug = Settings.Debug;
					// Local logging is switched along with the debug flag, using
					// LogFileSettings.LOG_FILE_PATH.
					ZenteRen.Log.EnableLocalLog(LogFileSettings.LOG_FILE_PATH, Settings.Debug);
					break;

				case Settings.SettingVal_e.Autostart:
					Settings.Autostart = (sender as Switch).IsToggled;
					break;

				case Settings.SettingVal_e.ProjectPopout:
					Settings.ProjectPopout = (sender as Switch).IsToggled;
					ZenteRen.Iras.Instance.Popout = Settings.ProjectPopout;
					break;

				case Settings.SettingVal_e.PushOnForeground:
					Settings.ShowPushOnForeground = (sender as Switch).IsToggled;
					ZenteRen.Iras.Instance.ShowPushOnForeground = Settings.ShowPushOnForeground;
					break;

				case Settings.SettingVal_e.ShowFAT:
					Settings.ShowFAT = (sender as Switch).IsToggled;
					ZenteRen.Iras.Instance.ShowFAT = Settings.ShowFAT;
					break;

				case Settings.SettingVal_e.KeepDisplayOn:
					Settings.KeepDisplayOn = (sender as Switch).IsToggled;
					ZenteRen.Iras.Instance.KeepDisplayOn = Settings.KeepDisplayOn;
					break;
			}
		}
	}

	public class SelectDialogSettingField : Grid
	{
		private Settings.SettingVal_e m_setting;
		private Label m_lbl;
		public SelectDialogSettingField( string _txtoben, string _txtunten, Settings.SettingVal_e _setting)
		{
			BackgroundColor = ZenteRen.IrasColors.GliederungselementBackground;
			m_setting = _setting;
			RowSpacing = 0;
			ColumnSpacing = 0;
			HeightRequest = 60;

			ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			RowDefinitions.Add(new RowDefinition { Height = new GridLength(1, GridUnitType.Star) });
			VerticalOptions = LayoutOptions.Start;
			
			m_lbl = new Label() { Text = _txtunten, TextColor = ZenteRen.IrasColors.LinkTextColor, Margin = new Thickness(5, 0, 0, 0) };
			Children.Add(new Label() { Text = _txtoben,  FontAttributes=FontAttributes.Bold, TextColor = ZenteRen.IrasColors.GliederungselementTextcolor, Margin = new Thickness(5, 0, 0, 0) }, 0, 0);
			Children.Add(m_lbl, 0, 1);
			var tgr = new TapGestureRecognizer();
			GestureRecognizers.Add(tgr);
			tgr.Tapped += Tgr_Tapped;
		}

		/// <summary>
		/// As an async void event handler, the tap returns before the action sheet and alert have
		/// finished.
		/// </summary>
		private async void Tgr_Tapped(object sender, EventArgs e)
		{
			string _option;
			switch (m_setting)
			{
				case Settings.SettingVal_e.Theme:
					// Wahl zwischen den Themeoptionen
					_option = await SettingsPage.Instance.DisplayActionSheet(ZenteRen.Txt.Get(ZenteRen.Text.Theme), ZenteRen.Txt.Get(ZenteRen.Text.Abbrechen), null, ZenteRen.IrasColors.Themes.ToArray());
					// The action sheet returns the text of the pressed button, so this check drops
					// the cancel button and any other result that is not a listed theme before
					// anything is stored.
					if (ZenteRen.IrasColors.Themes.Contains(_option))
					{
						m_lbl.Text = _option;
						Settings.Theme = m_lbl.Text;
						// The new theme is only saved here; the alert tells the user that a
						// restart is needed before it takes effect.
						await SettingsPage.Instance.DisplayAlert(ZenteRen.Txt.Get(ZenteRen.Text.Theme), ZenteRen.Txt.Get(ZenteRen.Text.NeedsRestart), ZenteRen.Txt.Get(ZenteRen.Text.Ok));
					}
					break;

				case Settings.SettingVal_e.Sprache:
					_option = await SettingsPage.Instance.DisplayActionSheet(ZenteRen.Txt.Get(ZenteRen.Text.Sprache), ZenteRen.Txt.Get(ZenteRen.Text.Abbrechen), null, Settings.Sprachen.ToArray());
					if (Settings.Sprachen.Contains(_option))
					{
						m_lbl.Text = _option;
						Settings.Sprache = m_lbl.Text;
						await SettingsPage.Instance.DisplayAlert(ZenteRen.Txt.Get(ZenteRen.Text.Sprache), ZenteRen.Txt.Get(ZenteRen.Text.NeedsRestart), ZenteRen.Txt.Get(ZenteRen.Text.Ok));
					}
					break;

			}

		}
	}
}
