/*
 * An expiring transfer record that holds a game client.
 */
using Arcane.Engine.Game.Objects;
using Arcane.Engine.Network.Clients;

namespace Arcane.Engine.Game.Transfers
{
    public interface iServerTransfer : iExpireAble
    {
        iGameClient Client { get; }
    }
}
