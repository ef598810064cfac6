/*
 * Int-backed connection codes: IsConnected is 0 and ConnectionLost is 1.
 */
namespace ZenteRen.Api
{
    public enum ErrorCodes : int
    {
        IsConnected = 0,
        ConnectionLost = 1
    }
}
