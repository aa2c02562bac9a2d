/*
 * Registers the job queue and job storage as single shared instances, because they hold the queue
 * and the job dictionary that every caller must see. JobService is created anew per resolve, with
 * property injection.
 */
using Autofac;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Services.Jobs
{
    public class JobsModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<JobQueue>()
                .As<IJobQueue>()
                .SingleInstance();

            builder.RegisterType<InMemoryJobStorage>()
                .As<IJobStorage>()
                .SingleInstance();

            builder.RegisterType<JobService>()
                .As<IJobService>()
                .AsSelf()
                .PropertiesAutowired()
                .InstancePerDependency();
        }
    }
}
