/*
 * Opens outgoing connections and returns each one as an initialized session with its own session
 * ID and receive-buffer block. OnEngineStart creates the shared ID and buffer pools, and Connect
 * draws from them. ClearSession returns both when the session closes or is disposed. BufferIndexes
 * links each session ID to its block so the block can be found again later.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;
using Arcane.Engine.Tools;

namespace Arcane.Engine.Network
{
    public static class RemoteManager
    {
        private static IDManager        IDManager;
        private static BufferManager    BufferManager;
        private static ConcurrentDictionary<uint, int>      BufferIndexes;

        /// <summary>
        /// Must run before Connect, which uses the pools created here.
        /// </summary>
        [EngineStart(EngineStartStep.PreData, 0)]
        public static void OnEngineStart()
        {
            IDManager                       = new IDManager();
            BufferManager                   = new BufferManager(50000, BufferManager.DefaultBlockSize);
            BufferManager.Setup();

            BufferIndexes                   = new ConcurrentDictionary<uint, int>();
        }

        public static bool Connect<pSessionType, pPacketParserType>(IPAddress IP, ushort Port, out pSessionType Session)
            where pSessionType : iSession, new()
            where pPacketParserType : iPacketParser, new()
        {
            // Session stays at its default value whenever false is returned.
            Session                         = default(pSessionType);
            try
            {
                uint SessionID;
                // Each failure below gives back what has been taken so far: first the ID, then the
                // buffer block.
                if (!IDManager.GetFreeID(out SessionID))
                    return false;

                byte[] ReadBuffer;
                int ReadOffset;
                if (!BufferManager.GetBlock(out ReadBuffer, out ReadOffset))
                {
                    IDManager.FreeID(SessionID);
                    return false;
                }

                Socket Socket;
                if (!SocketHelper.Connect(IP, Port, out Socket, 3500))
                {
                    IDManager.FreeID(SessionID);
                    BufferManager.FreeBlock(ReadOffset);
                    return false;
                }

                pPacketParserType PacketParser  = new pPacketParserType();
                // The block offset is stored under the session ID; ClearSession later uses this
                // entry to free both.
                BufferIndexes.TryAdd(SessionID, ReadOffset);
                Session                         = new pSessionType();
                Session.OnClose                += On_Session_Close;
                Session.OnDispose              += On_Session_Dispose;
                PacketParser.Initialize(Session);
                // The session comes back initialized but not started, so nothing is read until the
                // caller calls Start.
                Session.Initialize(SessionID, Socket, PacketParser, ReadBuffer, ReadOffset, BufferManager.DefaultBlockSize);

                return true;
            }
            catch (Exception e)
            {
                EngineLog.Write(e, "Error opening remote connection:");
                return false;
            }
        }

        private static void On_Session_Close(object sender, SessionCloseEventArgs args)
        {
            ClearSession(args.Session);
        }
        private static void On_Session_Dispose(object sender, SessionEventArgs args)
        {
            ClearSession(args.Session);
        }
        /// <summary>
        /// Runs on both close and dispose. The ID and the block are freed only once because of
        /// TryRemove.
        /// </summary>
        private static void ClearSession(iSession Session)
        {
            int Index;
            if (BufferIndexes.TryRemove(Session.SessionID, out Index))
            {
                IDManager.FreeID(Session.SessionID);
                BufferManager.FreeBlock(Index);
            }
        }
    }
}
