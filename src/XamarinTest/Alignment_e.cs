/*
 * Int-backed values: Hide is 0, Links is 1 and Rechts is 2.
 */
namespace XamarinTest
{
    public enum Alignment_e : int
    {
        Hide,
        Links,
        Rechts
    }
}
