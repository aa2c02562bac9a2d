using System.ServiceProcess;
using Octopus.Tentacle.Services;
using Octopus.Tentacle.Services.Jobs;

namespace Octopus.Tentacle
{
    /// <summary>
    /// The agent as a Windows service: the job queue and the hosted services run while it runs.
    /// </summary>
    public class TentacleService : ServiceBase
    {
        readonly IJobQueue jobQueue;
        readonly IServiceHostStarter serviceHostStarter;

        public TentacleService(IJobQueue jobQueue, IServiceHostStarter serviceHostStarter)
        {
            this.jobQueue = jobQueue;
            this.serviceHostStarter = serviceHostStarter;
            ServiceName = Program.ServiceName;
        }

        protected override void OnStart(string[] args)
        {
            jobQueue.Start();
            serviceHostStarter.Start();
        }

        protected override void OnStop()
        {
            serviceHostStarter.Stop();
        }
    }
}
