/*
 * Declares a callback that is handed an IrasProject when it is invoked.
 */
using ZenteRen;

namespace XamarinTest
{
    public interface IActiveWBProjChanged
    {
        void ActiveWBProjChanged(IrasProject _proj);
    }
}
