/*
 * A settings screen whose content is SettingsControl; its constructor stores itself in the static
 * Instance, which setting rows use to show dialogs.
 */
using Xamarin.Forms;

namespace XamarinTest
{
	class SettingsPage : ContentPage
	{
		public static SettingsPage Instance;
		public SettingsPage()
		{
			Instance = this;
			if (Device.RuntimePlatform == "iOS")
				NavigationPage.SetHasNavigationBar(this, true);
			else
				NavigationPage.SetHasNavigationBar(this, false);
			Title = ZenteRen.Txt.Get(ZenteRen.Text.PreferencesTitle);
			Content = new SettingsControl();

		}
	}
};
