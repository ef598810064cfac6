/*
 * Describes an assembly-internal navigation bar item with an id, a colour, a view and selection
 * flags.
 */
using Xamarin.Forms;

namespace XamarinTest
{
    interface INavBarItem
    {
        int ID { get; set; }
        Color BackColor { get; }
        View BaseView { get; }
        bool Selectable { get; set; }
        bool Selected { get; set; }
    }
}
