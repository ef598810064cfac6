/*
 * Declares three orientation requests: landscape, portrait, or any orientation.
 */
namespace Orientation
{
    public interface IOrientationService
    {
        void Landscape();
        void Portrait();
        void Any();
    }
}
