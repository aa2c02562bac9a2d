/*
 * Wires the deployment executor into the job queue's executor index and registers the controller
 * that executor depends on.
 */
using Autofac;
using Octopus.Tentacle.Deployment;

namespace Octopus.Tentacle.Services.Jobs.Deployment
{
    public class DeploymentModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            // The key must be the job's concrete type, because JobQueue looks up executors by
            // next.Job.GetType().
            builder.RegisterType<DeployPackageJobExecutor>()
               .Keyed<IJobExecutor>(typeof(DeployPackageJob))
               .InstancePerDependency();

            builder.RegisterType<DeploymentController>()
                .AsSelf()
                .AsImplementedInterfaces()
                .InstancePerDependency();
        }
    }
}
