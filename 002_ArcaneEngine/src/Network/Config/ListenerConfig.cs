using System;
using System.Net;

namespace Arcane.Engine.Network.Config
{
    /// <summary>
    /// Provides a class which contains configuration data needed for listeners.
    /// </summary>
    public sealed class ListenerConfig : iListenerConfig
    {
        #region Variables

        private string _IP;
        /// <summary>
        /// Gets the IP on which the listener will be listening.
        /// </summary>
        public string IP
        {
            get { return this._IP; }
            set { this._IP = value; }
        }
        IPAddress iListenerConfig.IP
        {
            // Parsed on every read, so a null or malformed IP fails here, not when it is set.
            get { return IPAddress.Parse(this.IP); }
        }

        /// <summary>
        /// UInt16 limits the port to 0–65535.
        /// </summary>
        private UInt16 _Port;
        /// <summary>
        /// Gets the port on which the listener will be listening.
        /// </summary>
        public UInt16 Port
        {
            get { return this._Port; }
            set { this._Port = value; }
        }
        UInt16 iListenerConfig.Port
        {
            get { return this.Port; }
        }
        
        /// <summary>
        /// Defaults to 0 and is passed on without a range check.
        /// </summary>
        private Int32 _BackLog = 0;
        /// <summary>
        /// Gets the maximum backlog.
        /// </summary>
        public Int32 BackLog
        {
            get { return this._BackLog; }
            set { this._BackLog = value; }
        }
        Int32 iListenerConfig.BackLog
        {
            get { return this.BackLog; }
        }

        /// <summary>
        /// Defaults to 0 and has no range check.
        /// </summary>
        private Int32 _MaxConnections;
        /// <summary>
        /// Gets the amount of maximum connections.
        /// </summary>
        public Int32 MaxConnections
        {
            get { return this._MaxConnections; }
            set { this._MaxConnections = value; }
        }
        Int32 iListenerConfig.MaxConnections
        {
            get { return this.MaxConnections; }
        }

        #endregion
    }
}
