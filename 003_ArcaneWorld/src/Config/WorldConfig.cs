/*
 * Holds the world server's settings as read from XML: paths to three further config files, plus
 * service and database sections. Each path setter stores the result of ToAbsolutePath against the
 * application base directory, not the raw text.
 */
using System;
using System.Xml.Serialization;
using Arcane.Engine.Config;

namespace Arcane.World.Config
{
    public sealed class WorldConfig
    {
        private string _EngineConfig;
        public string EngineConfig
        {
            get { return _EngineConfig; }
            // The base directory is read on every set, so the getter returns the converted path
            // and never the value that was assigned.
            set { _EngineConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString("\\")); }
        }

        private string _ServerConfig;
        public string ServerConfig
        {
            get { return _ServerConfig; }
            set { _ServerConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString("\\")); }
        }

        private string _GameConfig;
        public string GameConfig
        {
            get { return _GameConfig; }
            set { _GameConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString("\\")); }
        }

        public ServiceConfig Service { get; set; }

        public DatabaseConfig Database { get; set; }
    }
}
