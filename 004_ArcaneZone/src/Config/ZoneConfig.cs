/*
 * Holds the zone server's settings as read from a ZoneConfig XML root element. Each of the three
 * file-path setters passes the value through ToAbsolutePath, using the application base directory
 * escaped with "\\", so later readers see the resolved path.
 */
using System;
using System.Xml.Serialization;
using Arcane.Engine.Config;
using Arcane.Engine.Tools;

namespace Arcane.Zone.Config
{
    [Serializable]
    [XmlRoot("ZoneConfig")]
    public sealed class ZoneConfig
    {
        /// <summary>
        /// Each of these fields stores the converted path, not the raw setter value, so its getter
        /// returns the converted form.
        /// </summary>
        private string _EngineConfig;
        private string _ServerConfig;
        private string _GameConfig;

        public string EngineConfig
        {
            get { return this._EngineConfig; }
            set { this._EngineConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString("\\")); }
        }
        public string ServerConfig
        {
            get { return this._ServerConfig; }
            set { this._ServerConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString("\\")); }
        }
        public string GameConfig
        {
            get { return this._GameConfig; }
            set { this._GameConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString("\\")); }
        }

        /// <summary>
        /// Service and Database are stored as given, with no path handling; ZoneEngine copies both
        /// onto the engine config.
        /// </summary>
        public ServiceConfig Service { get; set; }
        public DatabaseConfig Database { get; set; }
    }
}
