/*
 * Registers UpgradeJobExecutor in the executor index under typeof(UpgradeJob), creating it anew
 * for each resolve.
 */
using Autofac;

namespace Octopus.Tentacle.Services.Jobs.Upgrade
{
    public class UpgradeModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<UpgradeJobExecutor>()
                   .Keyed<IJobExecutor>(typeof(UpgradeJob))
                   .InstancePerDependency();
        }
    }
}
