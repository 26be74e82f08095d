/*
 * Holds a service's Name and DisplayName in settable properties and exposes them read-only to
 * iServiceConfig callers through explicit forwarding getters.
 */
namespace Arcane.Engine.Config
{
    public sealed class ServiceConfig : iServiceConfig
    {
        public string Name
        {
            get;
            set;
        }

        string iServiceConfig.Name
        {
            get { return this.Name; }
        }

        public string DisplayName
        {
            get;
            set;
        }

        string iServiceConfig.DisplayName
        {
            get { return this.DisplayName; }
        }
    }
}
