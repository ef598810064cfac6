using System;

namespace ZenteRen
{
    /// <summary>
    /// Passed to IIrasApiAllEventReceived.ErrorOccured; the receivers read no member.
    /// </summary>
    public class ServerBoxErrorArgs : EventArgs
    {
    }
}
