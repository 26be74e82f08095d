using System;
using System.Collections.Concurrent;
using System.Data.SqlClient;
using Arcane.Engine;

/// <summary>
/// Handles all database operations.
/// </summary>
public static class DatabaseManager
{
	/// <summary>
	/// Holds all connection strings for different connection types.
	/// </summary>
	private static ConcurrentDictionary<DatabaseType, string> ConnectionStrings;

	/// <summary>
	/// Initializes the database.
	/// </summary>
	[EngineStart(EngineStartStep.PreData, uint.MaxValue)]
	public static void Initialize()
	{
		// Initialize.
		EngineLog.Write(EngineLogType.Startup, "Initializing database connections...");
		// Connection strings are only built here. GetConnection before Initialize throws on the
		// null dictionary.
		ConnectionStrings = new ConcurrentDictionary<DatabaseType, string>();

		// Add default connection strings.
		ConnectionStrings.TryAdd(DatabaseType.Auth, BuildConnectionString(GameEngine.InternalInstance.Config.Database.DB_Auth));
		// TryAdd ignores a repeated key, so a second Initialize on the fresh dictionary simply
		// fills it again.
		ConnectionStrings.TryAdd(DatabaseType.Game, BuildConnectionString(GameEngine.InternalInstance.Config.Database.DB_Game));

		// Finalize; Will create any databases needed if they don't exist.
		using (SqlConnection Con = GetConnection(DatabaseType.Auth))
		{
			// Opening each connection once at startup makes bad settings fail here, not on first
			// use. Close returns the connection to the pool.
			Con.Close();
		};

		// Finalize; Will create any databases needed if they don't exist.
		using (SqlConnection Con = GetConnection(DatabaseType.Game))
		{
			Con.Close();
		};
		
		// Return.
		EngineLog.Write(EngineLogType.Startup, "Database connections initialized successfully.{0}", Environment.NewLine);
	}

	/// <summary>
	/// Constructs a connection string for the given database.
	/// </summary>
	/// <param name="DatabaseName"></param>
	private static string BuildConnectionString(string DatabaseName)
	{
		// Build the connection string.
		SqlConnectionStringBuilder SB = new SqlConnectionStringBuilder();
		// Uses SQL Server authentication with the configured user and password, never Windows
		// authentication.
		SB.DataSource = GameEngine.InternalInstance.Config.Database.Host;
		SB.UserID = GameEngine.InternalInstance.Config.Database.Username;
		SB.Password = GameEngine.InternalInstance.Config.Database.Password;
		SB.InitialCatalog = DatabaseName;
		// MARS lets several readers share one connection, as a nested character query on the
		// shared connection may need.
		SB.MultipleActiveResultSets = true;
		SB.IntegratedSecurity = false;

		// For SQL connection testing.
		SB.MaxPoolSize = 500000;

		// Callers open connections from this string, so every connection of one type draws from
		// the same pool.
		return SB.ToString();
	}

	/// <summary>
	/// Gets a new SQL connection to the given database type.
	/// </summary>
	public static SqlConnection GetConnection(DatabaseType Type)
	{
		// Unknown types throw KeyNotFoundException. Open failures propagate to the caller.
		SqlConnection Con = new SqlConnection(ConnectionStrings[Type]);
		// Callers own the returned connection and must dispose of it.
		Con.Open();
		return Con;
	}

	/// <summary>
	/// Checks that the connection is still active and valid, and creates a new one if needed.
	/// </summary>
	/// <param name="con"></param>
	public static void CheckConnection(DatabaseType Type, ref SqlConnection con)
	{
		// Check the state of the connection.
		if (con.State == System.Data.ConnectionState.Broken || con.State == System.Data.ConnectionState.Closed)
		{
			// Get a new connection.
			con = GetConnection(Type);
		}
	}
}
