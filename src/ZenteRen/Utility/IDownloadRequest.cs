/*
 * Declares an assembly-internal callback that receives a finished Download object.
 */
using ZenteRen.Utility;

namespace ZenteRen.Utility
{
    interface IDownloadRequest
    {
        void DownloadFinished(Download dl);
    }
}
