/*
 * Supplies one shared setting: list views built with it keep each cell element rather than
 * recycling it.
 */
using ZenteRen;
using ZenteRen.Db;
using Xamarin.Forms;
using XamarinTest.Controls;
using Systemtools = ZenteRen.IrasBasicCommon.Utility.Systemtools;
using Image = Xamarin.Forms.Image;
using ZenteRen.IrasBasicCommon.Utility;

namespace XamarinTest
{
	public class GlobalSettings
	{
		public static ListViewCachingStrategy ListViewCachingStrategy
		{
			get { return ListViewCachingStrategy.RetainElement; }
		}
	}
}
