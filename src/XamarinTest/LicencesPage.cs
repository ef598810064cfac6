/*
 * Builds a scrollable page that lists each entry of the static Components table as a framed block
 * with its name, licence and project address, below a bold header text. The table is read in its
 * declared order, so reordering or adding rows changes the page directly; the page has no tap
 * handling.
 */
using System;
using Xamarin.Forms;
using ZenteRen;

namespace XamarinTest
{
	/// <summary>
	/// Lists the outside components the app ships with and the licence of each. Opened from the
	/// settings entry "Lizenzen"; the back button closes it.
	/// </summary>
	class LicencesPage : ContentPage
	{
		/// <summary>
		/// Name, licence and project address of each component.
		/// </summary>
		public static readonly string[][] Components =
		{
			new [] { "Xamarin.Forms", "MIT License", "https://github.com/xamarin/Xamarin.Forms" },
			new [] { "Xamarin.Essentials", "MIT License", "https://github.com/xamarin/Essentials" },
			new [] { "AndroidX (Xamarin bindings)", "MIT License; Android libraries: Apache License 2.0", "https://github.com/xamarin/AndroidX" },
			new [] { "Newtonsoft.Json", "MIT License", "https://www.newtonsoft.com/json" },
			new [] { "sqlite-net-pcl", "MIT License", "https://github.com/praeclarum/sqlite-net" },
			new [] { "SQLitePCLRaw", "Apache License 2.0", "https://github.com/ericsink/SQLitePCL.raw" },
			new [] { "SQLite", "Public Domain", "https://www.sqlite.org" },
			new [] { "SkiaSharp", "MIT License; Skia: BSD 3-Clause License", "https://github.com/mono/SkiaSharp" },
			new [] { "RestSharp", "Apache License 2.0", "https://github.com/restsharp/RestSharp" },
			new [] { "Rg.Plugins.Popup", "MIT License", "https://github.com/rotorgames/Rg.Plugins.Popup" },
			new [] { "FFImageLoading", "MIT License", "https://github.com/luberda-molinet/FFImageLoading" },
			new [] { "SignaturePad for Xamarin.Forms", "MIT License", "https://github.com/xamarin/SignaturePad" },
			new [] { "Settings Plugin (Plugin.Settings)", "MIT License", "https://github.com/jamesmontemagno/SettingsPlugin" },
			new [] { "Text To Speech Plugin (Plugin.TextToSpeech)", "MIT License", "https://github.com/jamesmontemagno/TextToSpeechPlugin" },
			new [] { "Visual Studio App Center SDK", "MIT License", "https://github.com/microsoft/appcenter-sdk-dotnet" },
			new [] { "Firebase Cloud Messaging", "Apache License 2.0", "https://firebase.google.com" },
		};

		public LicencesPage()
		{
			// Title and header come from Txt, so they follow the app's text lookup and are not
			// fixed strings.
			Title = Txt.Get(Text.AndroidStr_lizenzen);
			BackgroundColor = IrasColors.AppBackground;

			var stack = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(10), Spacing = 8 };
			stack.Children.Add(new Label() { Text = Txt.Get(Text.AndroidStr_lizenzensummary), FontAttributes = FontAttributes.Bold, TextColor = IrasColors.GliederungselementTextcolor });

			// One block per row, in array order; an empty table leaves only the header.
			foreach (var component in Components)
			{
				var entry = new StackLayout() { Orientation = StackOrientation.Vertical, Padding = new Thickness(5), Spacing = 0, BackgroundColor = IrasColors.GliederungselementBackground };
				// Each row must hold at least three strings in the order name, licence, address; a
				// shorter row throws IndexOutOfRangeException while the page is built.
				entry.Children.Add(new Label() { Text = component[0], FontAttributes = FontAttributes.Bold, TextColor = IrasColors.GliederungselementTextcolor });
				entry.Children.Add(new Label() { Text = component[1], TextColor = IrasColors.SubTextColor });
				// The address is only a label in the link colour; with no gesture recognizer
				// attached, tapping it opens nothing.
				entry.Children.Add(new Label() { Text = component[2], TextColor = IrasColors.LinkTextColor });
				stack.Children.Add(entry);
			}

			// Wrapped in a ScrollView so that a table taller than the screen can be scrolled.
			Content = new ScrollView() { Content = stack };
		}
	}
}
