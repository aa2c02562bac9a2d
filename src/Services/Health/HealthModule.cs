/*
 * Registers HealthService with Autofac as IHealthService and as itself, creating a new instance
 * per resolve and injecting settable properties.
 */
using Autofac;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Services.Health
{
    public class HealthModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<HealthService>()
                .As<IHealthService>()
                .AsSelf()
                .PropertiesAutowired()
                .InstancePerDependency();
        }
    }
}
