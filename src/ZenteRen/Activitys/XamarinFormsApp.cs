using Xamarin.Forms;


namespace ZenteRen.Activitys
{
    /// <summary>
    /// A Forms application whose root is whatever page the caller passes in.
    /// </summary>
    public class XamarinFormsApp : Xamarin.Forms.Application
    {
		public XamarinFormsApp(Xamarin.Forms.Page _page)
        {
			// The root page of your application
			MainPage = _page;
        }
    }
}
