/*
 * Listener settings: the IP to bind, a ushort port, a backlog length and a connection cap.
 */
using System;
using System.Net;

namespace Arcane.Engine.Network.Config
{
    public interface iListenerConfig
    {
        IPAddress IP { get; }
        UInt16 Port { get; }
        Int32 BackLog { get; }
        Int32 MaxConnections { get; }
    }
}
