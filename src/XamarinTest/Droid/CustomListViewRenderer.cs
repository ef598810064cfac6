/*
 * An Android renderer registered for every Xamarin.Forms ListView. It keeps the context and passes
 * element changes to the base renderer, returning early when the element is detached.
 */
using Android.Content;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using XamarinTest.Droid;

[assembly: ExportRenderer(typeof(ListView), typeof(CustomListViewRenderer))]
namespace XamarinTest.Droid
{
	class CustomListViewRenderer : ListViewRenderer
	{
		Context _context;

		public CustomListViewRenderer(Context context) : base(context)
		{
			_context = context;
		}

		protected override void OnElementChanged(
				ElementChangedEventArgs<ListView> e)
		{
			base.OnElementChanged(e);
			if (e.NewElement == null)
			{
				return;
			}
		}
	}
	
   
}
