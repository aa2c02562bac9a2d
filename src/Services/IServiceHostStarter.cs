/*
 * Contract for starting the service hosts and later stopping them again.
 */
namespace Octopus.Tentacle.Services
{
    public interface IServiceHostStarter
    {
        void Start();
        void Stop();
    }
}
