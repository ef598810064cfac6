/*
 * Declares a single settable integer ID property that implementers share.
 */
namespace XamarinTest
{
    public interface I_ID
    {
        int ID { get; set; }
    }
}
