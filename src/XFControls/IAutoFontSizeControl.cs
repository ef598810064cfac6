/*
 * Describes a font-sized control with a group name, a preferred size, a settable size and a
 * parent.
 */
using Xamarin.Forms;

namespace XFControls
{
    public interface IAutoFontSizeControl
    {
        string AutoSizeGroup { get; }

        double PreferredFontSize { get; }
        double FontSize { get; set; }

        Element Parent { get; }
    }
}
