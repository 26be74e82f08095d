/*
 * Dispatches received packets to static handler methods on a pool of worker threads, each serving
 * up to ClientsPerThread clients. Handler methods are found once by reflection and grouped by the
 * name of their attribute type, and each PacketManager uses one group. HandleClient gives a client
 * to the first thread with room; that thread subscribes to the client's parser event and queues
 * each packet. The thread's worker calls the method whose key matches the packet. RevokeClient
 * unsubscribes the client, disposes a thread left empty, and moves a thread that regains a slot
 * back to the available list.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using Arcane.Engine.Network.Clients;
using Arcane.Engine.Tools;

namespace Arcane.Engine.Network.Packets
{
    public sealed class PacketManager
    {
        public const int DefaultClientsPerThread = 30;

        /// <summary>
        /// Shared by all instances: maps a handler type name to a table of packet key to method. It
        /// is filled once, by the first LoadMethods call that finds it null.
        /// </summary>
        static private ConcurrentDictionary<string, ConcurrentDictionary<string, MethodInfo>> PacketHandlerMethods;
        private string PacketHandlerTypeName;
        public int ClientsPerThread { get; private set; }
        private ConcurrentDictionary<string, MethodInfo> PacketHandlers;

        private object ThreadLocker;
        /// <summary>
        /// Threads with room for more clients; new clients go to the first one. Threads at capacity
        /// are held in FullThreads instead.
        /// </summary>
        private List<PacketThread> AvailableThreads;
        private List<PacketThread> FullThreads;
        /// <summary>
        /// Records which thread serves each client, so RevokeClient can find it and a client is not
        /// assigned twice.
        /// </summary>
        private ConcurrentDictionary<iClient, PacketThread> ThreadsByClient;

        public PacketManager(string PacketHandlerTypeName, int ClientsPerThread = DefaultClientsPerThread)
        {
            this.PacketHandlerTypeName      = PacketHandlerTypeName;
            this.ClientsPerThread           = ClientsPerThread;

            LoadMethods();
            // The indexer throws KeyNotFoundException when LoadMethods found no handler type with
            // this name.
            this.PacketHandlers             = PacketHandlerMethods[PacketHandlerTypeName];

            this.ThreadLocker               = new object();
            this.AvailableThreads           = new List<PacketThread>();
            this.FullThreads                = new List<PacketThread>();
            this.ThreadsByClient            = new ConcurrentDictionary<iClient, PacketThread>();
        }
        private static void LoadMethods()
        {
            if (PacketHandlerMethods == null)
            {
                PacketHandlerMethods                            = new ConcurrentDictionary<string, ConcurrentDictionary<string, MethodInfo>>();

                ConcurrentDictionary<string, MethodInfo> Handlers;
                foreach (Type Type in Reflector.Global.GetTypes())
                {
                    // A type that throws during inspection is skipped, and the scan goes on with
                    // the next type.
                    try
                    {
                        // Only public, non-abstract types that implement iPacketHandler count. The
                        // interface is matched by name, ignoring case.
                        if (Type.IsAbstract || !Type.IsPublic || Type.GetInterface(typeof(iPacketHandler).Name, true) == null)
                            continue;

                        string Name                             = Type.Name;
                        // Types are keyed by simple name, so a later type with the same name is
                        // skipped and its methods are never scanned.
                        if (!PacketHandlerMethods.TryGetValue(Name, out Handlers))
                        {
                            Handlers                            = new ConcurrentDictionary<string, MethodInfo>();
                            PacketHandlerMethods.TryAdd(Name, Handlers);

                            object[] Attrs;
                            foreach (MethodInfo Method in Reflector.Global.GetMethods())
                            {
                                // A method joins this type's group when it carries the type as a
                                // custom attribute, and the attribute's Key is the packet key it
                                // handles. When two methods share a key, the first one found
                                // stays, because TryAdd leaves an existing entry in place.
                                Attrs                           = Method.GetCustomAttributes(Type, true);
                                if (Attrs.Length > 0)
                                {
                                    iPacketHandler Attr         = (iPacketHandler)Attrs[0];
                                    Handlers.TryAdd(Attr.Key, Method);
                                }
                            }
                        }
                    }
                    catch (Exception) {}
                }
            }
        }

        public void HandleClient(iClient Client)
        {
            if (Client.Session.PacketParser == null)
                return;

            // Takes the parser lock first and the manager lock second, in the same order as
            // RevokeClient. Holding the parser lock keeps any packet from being dispatched while
            // the thread subscribes.
            lock (Client.Session.PacketParser.ThreadLocker)
            {
                lock (this.ThreadLocker)
                {
                    PacketThread Thread;
                    if (this.AvailableThreads.Count > 0)
                    {
                        Thread              = this.AvailableThreads[0];
                    }
                    else
                    {
                        Thread              = new PacketThread(this, this.PacketHandlers);
                        this.AvailableThreads.Add(Thread);
                    }
                    // TryAdd fails for a client that already has a thread, so that client keeps
                    // its old thread. The fullness check below still runs on the thread just
                    // picked.
                    if (this.ThreadsByClient.TryAdd(Client, Thread))
                    {
                        Thread.HandleClient(Client);
                    }
                    // Example: with 30 clients per thread, adding the 30th client makes the thread
                    // full and moves it to FullThreads, so the next client gets a new thread.
                    if (Thread.IsFull)
                    {
                        this.AvailableThreads.Remove(Thread);
                        this.FullThreads.Add(Thread);
                    }
                }
            }
        }
        public void RevokeClient(iClient Client)
        {
            if (Client.Session.PacketParser == null)
                return;

            lock (Client.Session.PacketParser.ThreadLocker)
            {
                lock (this.ThreadLocker)
                {
                    PacketThread Thread;
                    if (this.ThreadsByClient.TryRemove(Client, out Thread))
                    {
                        Thread.RevokeClient(Client);
                        // An empty thread is removed from both lists, whichever one holds it,
                        // before it is drained and disposed.
                        if (Thread.ClientCount == 0)
                        {
                            this.AvailableThreads.Remove(Thread);
                            this.FullThreads.Remove(Thread);

                            // Waits until the queue drains, or the engine stops, before disposing,
                            // so packets already queued are still handled. A handler revoking its
                            // own client runs on the thread's worker, which does not wait for itself.
                            Thread.WaitForPacketsFinished();

                            Thread.Dispose();
                        }
                        else if (Thread.ClientCount == (this.ClientsPerThread - 1))
                        {
                            // A count exactly one below capacity means the thread was full before
                            // this removal, for example 29 left with 30 per thread, so it moves
                            // back to AvailableThreads.
                            this.FullThreads.Remove(Thread);
                            this.AvailableThreads.Add(Thread);
                        }
                    }
                }
            }
        }
    }

    /// <summary>
    /// Owns one worker thread and the clients assigned to it. Packets from their parsers go into
    /// one queue and are handled one at a time in the order they arrived.
    /// </summary>
    internal sealed class PacketThread
    {
        private PacketManager PacketManager;
        /// <summary>
        /// Keyed by session ID. It is used to count clients and to find the client for a parser's
        /// session when a packet arrives.
        /// </summary>
        private ConcurrentDictionary<uint, iClient> ClientsByID;
        private ConcurrentQueue<Pair<iClient, iPacket>> ToManage;
        private ConcurrentDictionary<string, MethodInfo> PacketHandlers;
        /// <summary>
        /// Dispose sets this to 1 once, through Interlocked, and the worker loop stops when it sees
        /// the change.
        /// </summary>
        private int IsDisposedInt;
        private Thread Worker;

        public bool IsFull
        {
            get
            {
                return this.ClientCount >= this.PacketManager.ClientsPerThread;
            }
        }
        public int  ClientCount
        {
            get
            {
                return this.ClientsByID.Count;
            }
        }
        private bool IsDisposed
        {
            get
            {
                return (this.IsDisposedInt > 0);
            }
        }

        public PacketThread(PacketManager PacketManager, ConcurrentDictionary<string, MethodInfo> PacketHandlers)
        {
            this.PacketManager          = PacketManager;
            this.PacketHandlers         = PacketHandlers;

            this.ClientsByID            = new ConcurrentDictionary<uint, iClient>();
            this.ToManage               = new ConcurrentQueue<Pair<iClient, iPacket>>();

            // The worker starts at once and keeps polling the queue until the thread is disposed
            // or the engine stops.
            this.Worker                 = new Thread(Work);
            this.Worker.Start();
        }
        public void Dispose()
        {
            // CompareExchange lets only the first Dispose call clear the fields.
            if (Interlocked.CompareExchange(ref this.IsDisposedInt, 1, 0) == 0)
            {
                this.PacketManager      = null;
                this.PacketHandlers     = null;

                this.ClientsByID.Clear();
                this.ClientsByID        = null;
            }
        }

        public void HandleClient(iClient Client)
        {
            // Subscribes only when the session ID is new, so a client is not attached twice to the
            // same parser event.
            if (this.ClientsByID.TryAdd(Client.Session.SessionID, Client))
            {
                Client.Session.PacketParser.OnPacketReceived     += On_PacketParser_PacketReceived;
            }
        }
        public void RevokeClient(iClient Client)
        {
            if (this.ClientsByID.TryRemove(Client.Session.SessionID, out Client))
            {
                Client.Session.PacketParser.OnPacketReceived     -= On_PacketParser_PacketReceived;
            }
        }

        private void On_PacketParser_PacketReceived(object sender, PacketEventArgs args)
        {
            iPacketParser Parser            = (iPacketParser)sender;

            iClient Client;
            // A packet from a session that is no longer in ClientsByID is dropped.
            if (this.ClientsByID.TryGetValue(Parser.Session.SessionID, out Client))
            {
                this.ToManage.Enqueue(new Pair<iClient, iPacket>(Client, args.Packet));
            }
        }
        
        public void WaitForPacketsFinished()
        {
            // Polls every millisecond. Count drops as soon as the worker dequeues a packet, so the
            // last packet may still be in its handler when this returns.
            while (this.ToManage.Count > 0 && GameEngine.InternalInstance.IsRunning && Thread.CurrentThread != this.Worker)
                Thread.Sleep(1);
        }
        private void Work()
        {
            Pair<iClient, iPacket> Entry;
            MethodInfo Method;

            while (!IsDisposed && GameEngine.InternalInstance.IsRunning)
            {
                try
                {
                    if (this.ToManage.TryDequeue(out Entry))
                    {
                        try
                        {
                            // Packets for a client disposed after they were queued are skipped,
                            // but the finally below still disposes them.
                            if (!Entry.First.IsDisposed)
                            {
                                if (this.PacketHandlers.TryGetValue(Entry.Second.Key, out Method))
                                {
                                    // Handlers are static: no target object is passed, and the
                                    // client and the packet are the two arguments.
                                    Method.Invoke(null, new object[] { Entry.First, Entry.Second });
                                }
                                else
                                {
                                    string Msg      = "No packet handler found for: Length: " + Entry.Second.Length;
                                    if (Entry.Second is ArcanePacket)
                                    {
                                        Msg        += String.Format("   >>  Header: {0}, Type: {1}", (Entry.Second as ArcanePacket).Header, (Entry.Second as ArcanePacket).Type);
                                    }
                                    SocketLog.Write(SocketLogType.Warnings, Msg);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            if (!IsDisposed && GameEngine.InternalInstance.IsRunning)
                            {
                                // Method.Invoke wraps a handler's exception in
                                // TargetInvocationException, so the inner exception is logged.
                                // Nothing is logged once the thread is disposed or the engine has
                                // stopped.
                                e           = (e.InnerException == null ? e : e.InnerException);
                                EngineLog.Write(e, "Error managing packets:");
                            }
                        }
                        finally
                        {
                            Entry.First                 = null;
                            // The packet is disposed after its handler returns, so a handler must
                            // not keep the packet for later use.
                            Entry.Second.Dispose();
                            Entry.Second                = null;
                        }
                    }
                }
                catch (Exception e)
                {
                    if (!IsDisposed && GameEngine.InternalInstance.IsRunning)
                    {
                        e           = (e.InnerException == null ? e : e.InnerException);
                        EngineLog.Write(e, "Error managing packets:");
                    }
                }
                finally
                {
                    // Runs after every pass, whether or not a packet was found, so each pass
                    // handles at most one packet and an empty queue never causes a busy spin.
                    Thread.Sleep(1);
                }
            }
        }
    }
}
