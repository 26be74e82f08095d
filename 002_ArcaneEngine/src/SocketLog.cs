using System;
using Arcane.Engine.Log;

/// <summary>
/// SocketLog is a class which implements Socket logging.
/// </summary>
internal sealed class SocketLog : FileLog
{
    private static SocketLog _Instance;

    /// <summary>
    /// Gets the type name of exceptions, used while logging exceptions.
    /// </summary>
    protected override string ExceptionTypeName { get { return SocketLogType.Exceptions.ToString(); } }

    private SocketLog(string Directory)
        :base(Directory)
    {
    }

    /// <summary>
    /// Gets the instance of this class.
    /// </summary>
    private static SocketLog Instance
    {
        get
        {
            // Needs a constructed GameEngine, because its StartDirectory is used. Entries go to
            // StartDirectory + "Socket".
            return _Instance ?? (_Instance = new SocketLog(Arcane.Engine.GameEngine.InternalInstance.StartDirectory + "Socket"));
        }
    }

    internal static void Write(SocketLogType Type, string Message, params object[] args)
    {
        SocketLog.Instance.Write(Type.ToString(), Message, args);
    }
    internal static void Write(Exception Exception, string Message, params object[] args)
    {
        SocketLog.Instance.WriteException(Exception, Message, args);
    }
}
