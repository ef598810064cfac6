using Xamarin.Forms;
using Xamarin.Essentials;

namespace XamarinTest
{
    public static class ViewExtension
    {
        /// <summary>
        /// im Parentbaum nach der MainPage suchen
        /// </summary>
        public static IRASMainPage GetMainpage(this Element view)
        {
            Element ropotilicus = view;
            while (ropotilicus != null)
            {
                if (ropotilicus is IRASMainPage)
                    return ropotilicus as IRASMainPage;
                ropotilicus = ropotilicus.Parent;
            }

            return null;
        }


    }
}
