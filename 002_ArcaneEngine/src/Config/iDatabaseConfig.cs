namespace Arcane.Engine.Config
{
    /// <summary>
    /// Read-only view of the database settings.
    /// </summary>
    public interface iDatabaseConfig
    {
        string Host { get; }
        string Username { get; }
        string Password { get; }
        string DB_Auth { get; }
        string DB_Game { get; }
    }
}
