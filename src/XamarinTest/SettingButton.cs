/*
 * A selectable settings-menu entry that stacks a bold caption over a subtitle and carries the
 * SettingButton_e section it stands for. The Selected property switches the entry's background
 * between the active and inactive list colours.
 */
using System;
using Xamarin.Forms;
using static XamarinTest.SettingButton;

namespace XamarinTest
{
	public class SettingButton : StackLayout
	{
		public enum SettingButton_e
		{
			Allgemein,
			Servereinstellungen,
			Debug,
			Autostart,
			Informationen,
			Bedienungsanleitung,
			Datenschutuz,
			Lizenzen,
			Projektexport,
			AppBeenden
        }

		public SettingButton.SettingButton_e Setting { get; set; }
		private Label m_lbloben;
		private Label m_lblunten;
		private bool m_selected;

		public SettingButton(string _Textoben, string _Textunten, SettingButton.SettingButton_e _setting)
		{
			Orientation = StackOrientation.Vertical;
			Padding = new Thickness(5);
			Setting = _setting;
			m_lbloben = new Label() { Text = _Textoben, FontAttributes= FontAttributes.Bold, Margin = new Thickness(10,(double)0) };
			m_lblunten = new Label() { Text = _Textunten, TextColor= ZenteRen.IrasColors.SubTextColor, Margin = new Thickness(10,(double)0) };
			Children.Add(m_lbloben);
			Children.Add(m_lblunten);
			// This goes through the setter rather than the field so the inactive background is
			// applied at construction. It must come after both labels exist, because the setter
			// writes their text colours.
			Selected = false;
		}


		public Boolean Selected
		{
			get
			{
				return m_selected;
			}

			set
			{
				// The two branches differ only in background colour; both set the same caption and
				// subtitle text colours.
				m_selected = value;
				if (m_selected == true)
				{
					BackgroundColor = ZenteRen.IrasColors.AktivesListElement;
					m_lbloben.TextColor = ZenteRen.IrasColors.EventListTextColor;
					m_lblunten.TextColor = ZenteRen.IrasColors.SubTextColor;
				}
                else
                {
					BackgroundColor = ZenteRen.IrasColors.InaktivesListElementHeader;
					m_lbloben.TextColor = ZenteRen.IrasColors.EventListTextColor;
					m_lblunten.TextColor = ZenteRen.IrasColors.SubTextColor;
				}
			}
		}
	}
}
