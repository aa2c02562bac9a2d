/*
 * Registers the download executor keyed by the DownloadPackageJob type, creating a fresh instance
 * on each resolution.
 */
using Autofac;

namespace Octopus.Tentacle.Services.Jobs.Download
{
    public class DownloadModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<DownloadPackageJobExecutor>().Keyed<IJobExecutor>(typeof(DownloadPackageJob))
                   .InstancePerDependency();
        }
    }
}
