/*
 * Gathers engine settings: a text Encoding plus service, database, data and game sections.
 */
using System.Text;

namespace Arcane.Engine.Config
{
    public interface iEngineConfig
    {
        Encoding Encoding { get; }

        iServiceConfig Service { get; }
        iDatabaseConfig Database { get; }
        DataConfig Data { get; }
        GameConfig Game { get; }
    }
}
