/*
 * Declares a one-method contract through which callers ask an implementer to CloseNora.
 */
namespace NoRA.Controller
{
    public interface INoraIras
    {
        void CloseNora();
    }
}
