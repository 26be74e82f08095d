/*
 * A client's login state: authentication, account, world and a transfer flag; IsLoggedIn is
 * read-only and the rest are settable.
 */
using System;
using Arcane.Engine.Game.Accounts;
using Arcane.Engine.Game.Worlds;

namespace Arcane.Engine.Network.Clients
{
    public interface iGameClient : iClient
    {
        Boolean IsAuthenticated { get; set; }
        iAccount Account { get; set; }

        Boolean IsLoggedIn { get; }

        Boolean IsTransfering { get; set; }

        iWorld World { get; set; }
    }
}
