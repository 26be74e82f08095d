/*
 * Holds database connection settings in settable properties and hands them to iDatabaseConfig
 * callers read-only, through explicit getters that forward to the public properties.
 */
namespace Arcane.Engine.Config
{
    public sealed class DatabaseConfig : iDatabaseConfig
    {
        public string Host
        {
            get;
            set;
        }

        /// <summary>
        /// Returns the public Host itself, so code that holds only the interface sees later
        /// assignments but has no setter.
        /// </summary>
        string iDatabaseConfig.Host
        {
            get { return this.Host; }
        }

        public string Username
        {
            get;
            set;
        }

        string iDatabaseConfig.Username
        {
            get { return this.Username; }
        }

        public string Password
        {
            get;
            set;
        }

        string iDatabaseConfig.Password
        {
            get { return this.Password; }
        }

        public string DB_Auth
        {
            get;
            set;
        }

        string iDatabaseConfig.DB_Auth
        {
            get { return this.DB_Auth; }
        }

        public string DB_Game
        {
            get;
            set;
        }

        string iDatabaseConfig.DB_Game
        {
            get { return this.DB_Game; }
        }
    }
}
