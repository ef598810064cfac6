/*
 * Defines a cached image control, based on FFImageLoading's CachedImage, whose property-change
 * handler writes diagnostic lines to the console. It logs each property change with its binding
 * context and logs Source changes again for two group labels.
 */
using System;
using System.Linq;
using ZenteRen;
using ZenteRen.Db;
using Xamarin.Forms;
using XamarinTest.Controls;
using Systemtools = ZenteRen.IrasBasicCommon.Utility.Systemtools;
using Image = Xamarin.Forms.Image;
using System.ComponentModel;
using ZenteRen.IrasBasicCommon.Utility;
using FFImageLoading.Forms;

namespace XamarinTest
{
	public class ListImage : CachedImage
	{
		public ListImage()
		{
			
		}

		/// <summary>
		/// Does nothing until a binding context is set; then it writes the context's text and the
		/// changed property's name.
		/// </summary>
		private void ListImage_PropertyChanged(object sender, PropertyChangedEventArgs e)
		{
			if ((sender as ListImage).BindingContext != null)
			{
				ListImage lpl = sender as ListImage;

				Systemtools.ConsoleWriteLine(lpl.BindingContext.ToString() + " "+ e.PropertyName );
				// Matches on the context's ToString text, so only items whose text contains either
				// group label get the extra Source log.
				if (lpl.BindingContext.ToString().Contains("Gruppe 6") || lpl.BindingContext.ToString().Contains("Gruppe 4"))
					{
					
					if (e.PropertyName == "Source")
					{
						Systemtools.ConsoleWriteLine(((sender as ListImage).BindingContext).ToString()+ " " + e.PropertyName);
					}
				}
			}
		}
	}
}
