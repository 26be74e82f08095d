/// <summary>
/// Entry types of the engine log; each type's name is the name of the file it is written to.
/// </summary>
internal enum EngineLogType
{
    Startup,
    Warnings,
    Exceptions,
}

/// <summary>
/// Entry types of the game log, shared by the programs.
/// </summary>
public enum GameLogType
{
    Startup,
    Exceptions,
    World,
    ServerInformation,
    Status,
    Success,
    Error,
    Information,
}

/// <summary>
/// Entry types of the socket log.
/// </summary>
internal enum SocketLogType
{
    Normal,
    Startup,
    Warnings,
    Exceptions,
}

/// <summary>
/// The databases <see cref="DatabaseManager"/> connects to.
/// </summary>
public enum DatabaseType
{
    Auth,
    Game,
}

/// <summary>
/// Engine start steps. PreData (0) runs before the game data is loaded, every other step after it.
/// </summary>
internal enum EngineStartStep : uint
{
    PreData = 0,
    Logic = 1,
}

/// <summary>
/// Game start steps, run in this order after the engine steps of the same phase. EngineStart (0)
/// runs before the game data is loaded.
/// </summary>
public enum GameStartStep : uint
{
    EngineStart = 0,
    Initialization = 1,
    DataLoad = 2,
    NetworkManagerSetup = 3,
    PacketHandlers = 4,
}

/// <summary>
/// A start attribute: the step it runs in, and its order inside that step.
/// </summary>
public interface iStartAttribute
{
    uint Step { get; }
    uint InnerStep { get; }
}
