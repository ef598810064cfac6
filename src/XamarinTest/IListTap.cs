/*
 * Declares a callback for a tapped list item, whose sender is passed as object.
 */
namespace XamarinTest
{
    public interface IListTap
    {
        void ItemTapped(object Sender);
    }
}
