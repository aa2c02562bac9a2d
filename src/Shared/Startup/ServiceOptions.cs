/*
 * Carries what ServiceInstaller needs: the service name, the assembly whose file path becomes the
 * service executable, and an optional description.
 */
using System.Reflection;

namespace Octopus.Shared.Startup
{
    public class ServiceOptions
    {
        public ServiceOptions(string serviceName, Assembly assembly)
        {
            ServiceName = serviceName;
            Assembly = assembly;
        }

        public string ServiceName { get; private set; }
        public Assembly Assembly { get; private set; }
        public string Description { get; set; }
    }
}
