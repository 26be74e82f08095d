/*
 * Socket extensions that swallow every exception. Kill shuts down both directions and then closes
 * the socket. Connect hands back either a connected TCP socket or null.
 */
using System;
using System.Net;
using System.Net.Sockets;

namespace Arcane.Engine.Network
{
    /// <summary>
    /// Socket helpers that never throw.
    /// </summary>
    public static class SocketHelper
    {
        public static void Kill(this Socket Socket)
        {
            // A null socket is ignored, so callers need no null check before killing.
            if (Socket == null)
                return;
            Socket.ShutdownSafely(SocketShutdown.Both);
            try { Socket.Close(); }
            catch (Exception) { }
        }

        public static void ShutdownSafely(this Socket Socket, SocketShutdown How)
        {
            try { Socket.Shutdown(How); }
            catch (Exception) { }
        }

        /// <summary>
        /// Connects a new TCP socket, giving up after TimeoutMS milliseconds.
        /// </summary>
        public static bool Connect(IPAddress IP, ushort Port, out Socket Socket, int TimeoutMS)
        {
            Socket = new Socket(IP.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            try
            {
                IAsyncResult Result = Socket.BeginConnect(IP, Port, null, null);
                // WaitOne returns false on timeout. Connected is checked as well because the
                // handle also signals when the connect fails.
                if (Result.AsyncWaitHandle.WaitOne(TimeoutMS) && Socket.Connected)
                {
                    Socket.EndConnect(Result);
                    return true;
                }
            }
            catch (Exception) { }
            // Reached on timeout, refusal or a thrown connect; the socket is closed so a pending
            // attempt does not linger.
            Socket.Kill();
            Socket = null;
            return false;
        }
    }
}
