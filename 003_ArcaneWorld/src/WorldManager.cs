using System;
using System.Net;
using System.Threading;

using Arcane.Engine.Network.Config;
using Arcane.Engine.Network;
using Arcane.Engine.Game.Worlds;
using Arcane.Engine.Network.Packets;
using Arcane.Engine.Network.Sessions;

using Arcane.World.Network;
using Arcane.Engine.Network.Clients;
using static Arcane.Engine.Network.InternalOpCode.World;

namespace Arcane.World
{
	/// <summary>
	/// Manages the world.
	/// </summary>
	public sealed class WorldManager : iWorld
	{
		#region Fields

		// Authentication

		private static Boolean IsAuthenticated;
		private static AuthClient AuthClient;
		private static PacketManager AuthPacketManager;

		// Misc

		private static Object ThreadLocker;

		#endregion

		#region Properties

		/// <summary>
		/// World configuration.
		/// </summary>
		public WorldConfig Config { get; private set; }
		/// <summary>
		/// World status.
		/// </summary>
		public WorldStatus Status { get; private set; }
		/// <summary>
		/// Indicates whether the game server is connected.
		/// </summary>
		Boolean iWorld.IsConnected { get { return true; } }
		/// <summary>
		/// Indicates whether the game server is ready to listen for clients.
		/// </summary>
		Boolean iWorld.IsReady { get { return true; } }
		/// <summary>
		/// Indicates whether the authentication server is connected.
		/// </summary>
		public static Boolean IsAuthServerConnected { get { return AuthClient != null && !AuthClient.IsDisposed; } }
		/// <summary>
		/// Gets the current instance of <see cref="WorldManager"/>
		/// </summary>
		public static WorldManager Instance { get; private set; }

		#endregion

		#region Methods

		#region Engine Startup

		/// <summary>
		/// Called to initialize properties and engines.
		/// </summary>
		[GameStart(GameStartStep.NetworkManagerSetup, UInt32.MaxValue)]
		public static void OnGameStart()
		{
			//
			// Instanciate our World Manager
			//
			Instance = new WorldManager() { Status = WorldStatus.Offline };

			//
			// Connect auth server
			//
			ConnectAuthServer();

			//
			// Catch engine events
			//
			WorldEngine.Instance.OnStartupComplete += On_WorldEngine_StartupComplete;
		}

		/// <summary>
		/// Connect auth server.
		/// </summary>
		private static void ConnectAuthServer()
		{
			//
			// Parse our auth server IP
			//
			IPAddress Address;

			if (!IPAddress.TryParse(WorldEngine.ServerConfig.AuthServer.Internal.IP, out Address))
				throw new InvalidOperationException("Error parsing auth server internal IP.");

			UInt16 Port = WorldEngine.ServerConfig.AuthServer.Internal.Port;

			//
			// Try to connect to our auth server
			//
			GameLog.Write(GameLogType.Success, "Connecting auth server on [{0}:{1}]...", Address, Port);
			
			AuthSession Session = null;

			Int32 Tries = 1;

			// Retries with a 1 ms pause for as long as the engine runs; Tries is only used for the
			// log line.
			while (!RemoteManager.Connect<AuthSession, ArcanePacketParser>(Address, Port, out Session) && WorldEngine.Instance.IsRunning)
			{
				Tries++;

				GameLog.Write(GameLogType.Success, "Connecting auth server on [{0}:{1}] ({2} tries)...", Address, Port, Tries);

				Thread.Sleep(1);
			}

			// Reached when the engine stopped before a connection was made, so no client, packet
			// manager or lock object is created.
			if(!WorldEngine.Instance.IsRunning)
				return;

			//
			// Authenticate world once we are successfully connected
			//
			GameLog.Write(GameLogType.Success, "Connection success. Authenticating...");

			AuthPacketManager = new PacketManager(typeof(AuthPacketHandler).Name, 30);
			AuthClient = new AuthClient(Session);
			// The lock is created only after a successful connection; UpdateWorldStatus locks on
			// it, so it relies on the engine having got this far.
			ThreadLocker = new Object();

			// Handle auth client

			AuthPacketManager.HandleClient(AuthClient);

			// Accept server's packets
			
			Session.Start();

			// Request authentication

			using (AuthPacket Packet = new AuthPacket(H1.Authenticate))
				AuthClient.Send(Packet);

			// Wait until we are authenticated

			while (!IsAuthenticated && WorldEngine.Instance.IsRunning)
				Thread.Sleep(1);

			if(!WorldEngine.Instance.IsRunning)
				return;

			GameLog.Write(GameLogType.Success, "Authentication success. World ID: {0}{1}", Instance.Config.WorldID, Environment.NewLine);
		}

		/// <summary>
		/// Called when the engine finished initializing.
		/// </summary>
		private static void On_WorldEngine_StartupComplete(Object sender, EventArgs args)
		{
			//
			// Prepare auto world status system
			//
			GameClientManager.Instance.OnClientConnected += On_GameClientManager_ClientConnected;
			// Handlers are hooked only after startup completes, so status is not recomputed while
			// the world is still Offline.
			GameClientManager.Instance.OnClientDisconnected += On_GameClientManager_ClientDisconnected;

			// Set before the first load check, so the first connect is compared against Low.
			Instance.Status = WorldStatus.Low;

			//
			// Send world started to our authentication server
			//
			using (AuthPacket Packet = new AuthPacket(H1.ServerReady))
				SendAuth(Packet);
		}

		/// <summary>
		/// Called when a game client is connected.
		/// </summary>
		private static void On_GameClientManager_ClientConnected(Object sender, ClientEventArgs<GameClient> args)
		{
			UpdateWorldStatus();
		}

		/// <summary>
		/// Called when a game client is disconnected.
		/// </summary>
		private static void On_GameClientManager_ClientDisconnected(Object sender, ClientEventArgs<GameClient> args)
		{
			UpdateWorldStatus();
		}

		/// <summary>
		/// Update this world's status.
		/// </summary>
		private static void UpdateWorldStatus()
		{
			lock (ThreadLocker)
			{
				// Integer counts are cast to Double so the division keeps its fraction. Example:
				// 40 of 120 connections gives 33.33..., just over 33.3, so Medium; 80 of 120 gives
				// 66.66..., just over 66.6, so High. A MaxConnections of zero gives Infinity or
				// NaN; NaN fails both tests and ends as High.
				Double Percentage = (Double)GameClientManager.Instance.ConnectedClients / Instance.Config.Game.MaxConnections * 100;

				WorldStatus CurrentStatus;

				// Load: LOW, NORMAL, FULL

				if (Percentage <= 33.3)
					CurrentStatus = WorldStatus.Low;
				else if (Percentage <= 66.6)
					CurrentStatus = WorldStatus.Medium;
				else
					CurrentStatus = WorldStatus.High;

				// Only changes are sent, so repeated joins within one band produce no packets.
				if (CurrentStatus != Instance.Status)
				{
					Instance.Status = CurrentStatus;

					using (AuthPacket Packet = new AuthPacket(H1.UpdateWorldStatus))
					{
						// The status goes out as a single byte, so WorldStatus values must fit in
						// 0-255.
						Packet.WriteByte((Byte)CurrentStatus);
						SendAuth(Packet);
					}
				}
			}
		}

		#endregion

		#region Network

		public static void SendAuth(iPacket Packet)
		{
			// Packets are dropped silently when the auth client is missing or disposed.
			if (IsAuthServerConnected)
				AuthClient.Send(Packet);
		}

		#region Auth Server

		/// <summary>
		/// Called when an authentication request response is received.
		/// </summary>
		[AuthPacketHandler(Arcane.Engine.Network.InternalOpCode.Auth.H1.AuthenticationResponse)]
		public static void On_AuthServer_AuthenticationResponse(AuthClient Client, iPacket Packet)
		{
			Byte worldID = 0;
			Boolean WasAuthenticated;

			// The world ID is only read when the server accepted us; a refusal carries just the
			// boolean.
			if (!Packet.ReadBool(out WasAuthenticated) || (WasAuthenticated && !Packet.ReadByte(out worldID)))
			{
				GameLog.Write(GameLogType.Error, "Error reading authentication response packet.");
				return;
			}

			if (!WasAuthenticated)
			{
				GameLog.Write(GameLogType.Error, "No more worlds are required.");
				return;
			}

            // The ID given by the auth server must match one of the worlds in the server config.
            WorldConfig Config = WorldEngine.ServerConfig.Worlds.Find((WorldConfig w) => w.WorldID.Equals(worldID));

            if (Config == null)
            {
                GameLog.Write(GameLogType.Error, "Can't find world config with ID '{0}'.", worldID);
                return;
            }

            //
            // Apply config
            //
            Instance.Config = Config;
			// Set last, after Config is assigned, because ConnectAuthServer spins on this flag and
			// then reads Instance.Config.WorldID; on a failed read, a refusal or an unknown ID the
			// flag stays false and that loop keeps waiting until the engine stops.
			IsAuthenticated = true;
		}

		#endregion

		#endregion

		#endregion
	}
}
