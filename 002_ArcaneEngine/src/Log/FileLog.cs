/*
 * Formats each entry with the current local time and appends it to <Directory><LogName>.log,
 * creating the folder first. Exception entries go to the log that a subclass names through
 * ExceptionTypeName.
 */
using System;
using System.IO;

namespace Arcane.Engine.Log
{
    /// <summary>
    /// Writes each log to a file of its own name in Directory, one timestamped line per entry.
    /// </summary>
    public abstract class FileLog : iLogWriter
    {
        private string Directory;

        protected abstract string ExceptionTypeName { get; }

        protected FileLog(string Directory)
        {
            // The trailing backslash lets Write join the path by concatenation: "Logs" gives
            // "Logs\Exceptions.log".
            this.Directory = Directory.ToEscapedString("\\");
        }

        public void Write(string LogName, string Message, params object[] args)
        {
            string Line = String.Format("[{0:yyyy-MM-dd HH:mm:ss}] {1}{2}", DateTime.Now, args.Length > 0 ? String.Format(Message, args) : Message, Environment.NewLine);
            // Locking the instance keeps concurrent lines from the same writer from interleaving.
            lock (this)
            {
                System.IO.Directory.CreateDirectory(this.Directory);
                File.AppendAllText(this.Directory + LogName + ".log", Line);
            }
        }

        public void WriteException(Exception Exception, string Comment, params object[] args)
        {
            this.Write(this.ExceptionTypeName, (args.Length > 0 ? String.Format(Comment, args) : Comment) + Environment.NewLine + Exception);
        }
    }
}
