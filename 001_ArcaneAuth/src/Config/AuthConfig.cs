/*
 * Holds the authentication server's settings as loaded from XML: paths to the engine, server and
 * game configuration files, plus service and database settings.
 */
using System;

namespace Arcane.Auth.Config
{
    using Arcane.Engine.Config;

    public sealed class AuthConfig
    {
        private String _EngineConfig;
        public String EngineConfig
        {
            get { return _EngineConfig; }
            // Each of the three path setters resolves the assigned value through ToAbsolutePath
            // against the application base directory before storing it, so LoadFile later receives
            // the resolved path.
            set { _EngineConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString(@"\")); }
        }

        private String _ServerConfig;
        public String ServerConfig
        {
            get { return _ServerConfig; }
            set { _ServerConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString(@"\")); }
        }

        private String _GameConfig;
        public String GameConfig
        {
            get { return _GameConfig; }
            set { _GameConfig = value.ToAbsolutePath(AppDomain.CurrentDomain.BaseDirectory.ToEscapedString(@"\")); }
        }

        public ServiceConfig Service
        {
            get;
            set;
        }

        public DatabaseConfig Database
        {
            get;
            set;
        }
    }
}
