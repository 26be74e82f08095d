using Arcane.Engine.Data.Stats;

namespace Arcane.Engine.Data.Characters
{
    /// <summary>
    /// This represents a default stat set which comes with the clients.
    /// </summary>
    public sealed class FreeStat
    {
        /// <summary>
        /// The StatsHolder instance which holds the data of the stat.
        /// </summary>
        public StatsHolder Stats { get; private set; }

        /// <summary>
        /// This is the constructor of the FreeStat which can be called from anywhere
        /// which wont cause any problem but it is NOT suggested because it will create
        /// a default StatsHolder object which will use more memory!
        /// In case of being called, it will create a default StatsHolder instance.
        /// </summary>
        public FreeStat()
        {
            // Every call allocates its own StatsHolder, so instances never share stats.
            Stats = new StatsHolder();
        }
    }
}
