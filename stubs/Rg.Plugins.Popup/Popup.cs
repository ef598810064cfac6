// Stand-in for Rg.Plugins.Popup (package not served here): Popup.Init, the called members only.
namespace Rg.Plugins.Popup
{
    public static class Popup
    {
        /// <summary>
        /// Called by the activity with its Context and Bundle (typed object so no Android type is
        /// needed). The popup stack below is plain Forms code, so there is nothing to set up.
        /// </summary>
        public static void Init(object context, object bundle)
        {
        }
    }
}
