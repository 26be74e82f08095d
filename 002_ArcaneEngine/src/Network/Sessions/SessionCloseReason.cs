/*
 * Int reasons for closing a session: the client closed it, the server closed it, a read failed, or
 * a send failed.
 */
namespace Arcane.Engine.Network.Sessions
{
    public enum SessionCloseReason : int
    {
        ClientClosed  = 0,
        ServerClosed  = 1,
        ReadError     = 2,
        SendError     = 3
    }
}
