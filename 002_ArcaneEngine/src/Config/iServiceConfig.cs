/*
 * Names a service with an internal Name and a DisplayName.
 */
namespace Arcane.Engine.Config
{
    public interface iServiceConfig
    {
        string Name { get; }
        string DisplayName { get; }
    }
}
