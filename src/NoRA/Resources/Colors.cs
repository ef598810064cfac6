/*
 * Names the three stock Xamarin.Forms colors silver, black and gray as shared background colors.
 */
using Xamarin.Forms;

namespace NoRA.Resources
{
    public static class Colors
    {
        public static readonly Color SilverBackground = Xamarin.Forms.Color.Silver;
        public static readonly Color BlackBackground = Xamarin.Forms.Color.Black;
        public static readonly Color GrayBackground = Xamarin.Forms.Color.Gray;
    }
}
