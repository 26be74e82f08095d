using System;
using Arcane.Engine.Log;

/// <summary>
/// EngineLog is a class which implements the global engine logging.
/// </summary>
internal sealed class EngineLog : FileLog
{
    /// <summary>
    /// Created on the first write.
    /// </summary>
    private static EngineLog _Instance;

    /// <summary>
    /// Gets the type name of exceptions, used while logging exceptions.
    /// </summary>
    protected override string ExceptionTypeName { get { return EngineLogType.Exceptions.ToString(); } }

    private EngineLog(string Directory)
        :base(Directory)
    {
    }

    /// <summary>
    /// Gets the instance of this class.
    /// </summary>
    private static EngineLog Instance
    {
        get
        {
            // Needs a constructed GameEngine, because InternalInstance supplies the base
            // directory. Entries go to StartDirectory + "Engine".
            return _Instance ?? (_Instance = new EngineLog(Arcane.Engine.GameEngine.InternalInstance.StartDirectory + "Engine"));
        }
    }

    internal static void Write(EngineLogType Type, string Message, params object[] args)
    {
        EngineLog.Instance.Write(Type.ToString(), Message, args);
    }
    internal static void Write(Exception Exception, string Message, params object[] args)
    {
        EngineLog.Instance.WriteException(Exception, Message, args);
    }
}

/// <summary>
/// GameLog is a class which implements game logs.
/// </summary>
public sealed class GameLog : FileLog
{
    private static GameLog _Instance;

    /// <summary>
    /// Gets the type name of exceptions, used while logging exceptions.
    /// </summary>
    protected override string ExceptionTypeName { get { return GameLogType.Exceptions.ToString(); } }

    private GameLog(string Directory)
        :base(Directory)
    {
    }

    /// <summary>
    /// Gets the instance of this class.
    /// </summary>
    private static GameLog Instance
    {
        get
        {
            // Same rule as the engine log. Entries go to StartDirectory + "Game".
            return _Instance ?? (_Instance = new GameLog(Arcane.Engine.GameEngine.InternalInstance.StartDirectory + "Game"));
        }
    }

    public static void Write(GameLogType Type, string Message, params object[] args)
    {
        GameLog.Instance.Write(Type.ToString(), Message, args);
    }
    public static void Write(Exception Exception, string Message, params object[] args)
    {
        GameLog.Instance.WriteException(Exception, Message, args);
    }
}
