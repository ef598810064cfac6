/*
 * Shows an image picked by a Source string. If any embedded resource name in this assembly
 * contains that string, the resource is loaded; otherwise the string is converted directly to an
 * ImageSource.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace XFControls
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MyImage : ContentView
	{
		List<string> m_resourcePaths;

		public static readonly BindableProperty SourceProperty =
			BindableProperty.Create("Source", typeof(string), typeof(MyImage), null, BindingMode.OneWay);

		public MyImage ()
		{
			InitializeComponent ();
		}

		
		public string Source
		{
			get { return (string)GetValue(SourceProperty); }
			set { SetValue(SourceProperty, value); }
		} 

		/// <summary>
		/// Reads the manifest resource names on first use and caches them in m_resourcePaths for
		/// every later lookup.
		/// </summary>
		private List<string> ResourcePaths =>
			m_resourcePaths ??
			(m_resourcePaths = ((TypeInfo)(typeof(MyImage))).Assembly.GetManifestResourceNames().Select(x => x).ToList());


		protected override void OnPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null)
		{
			base.OnPropertyChanged(propertyName);
			if (propertyName == "Source")
			{
				var img = (string)GetValue(SourceProperty);
				//Versucht das Bild erstmal direkt (_variante A)
				var resouce = (ImageSource)img;

				// Takes the first resource name containing the string as a substring, so
				// "logo.png" matches any resource ending in that name.
				var name = img == null ? null : ResourcePaths.FirstOrDefault(x => x.Contains(img));
				if (name != null)
					resouce = ImageSource.FromResource(name, typeof(MyImage));
				theImage.Source = resouce;
			}
		}
	}
}
