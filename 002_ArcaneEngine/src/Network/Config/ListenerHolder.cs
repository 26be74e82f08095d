/*
 * Groups two listener configurations, named Game and Internal, as settable properties.
 */
namespace Arcane.Engine.Network.Config
{
    public class ListenerHolder
    {
        public ListenerConfig Game
        {
            get;
            set;
        }

        public ListenerConfig Internal
        {
            get;
            set;
        }
    }
}
