using Arcane.Engine.Network.Sessions;

namespace Arcane.Engine.Network.Clients
{
    /// <summary>
    /// Typed form of <see cref="iGameClient"/>.
    /// </summary>
    public interface iGameClient<pClientType, pSessionType> : iGameClient, iClient<pClientType, pSessionType>
        where pClientType : iGameClient<pClientType, pSessionType>
        where pSessionType : iSession<pSessionType>
    {
    }
}
