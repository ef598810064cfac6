/*
 * Holds a phone flag that starts false and can only be switched on.
 */
using Xamarin.Forms;

namespace ZenteRen
{
    public static class Gadget
    {
        public static bool IsPhone { get; private set; }

        public static void SetIsPhone()
        {
            IsPhone = true;
        }
    }
}
