/*
 * Walks up the Parent chain, starting with the element itself, and returns the first IRASMainPage
 * it finds. It returns null when the chain ends without one or the element passed in is null.
 */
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
            Element element = view;
            while (element != null)
            {
                if (element is IRASMainPage)
                    return element as IRASMainPage;
                element = element.Parent;
            }

            return null;
        }


    }
}
