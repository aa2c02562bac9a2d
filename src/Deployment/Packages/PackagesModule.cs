/*
 * Registers the package installer and package service with Autofac: one installer per lifetime
 * scope, and a new service, with property injection, on each resolve.
 */
using Autofac;
using Octopus.Shared.Contracts;
using Octopus.Tentacle.Services.Packages;

namespace Octopus.Tentacle.Deployment.Packages
{
    public class PackagesModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<PackageInstaller>().As<IPackageInstaller>().InstancePerLifetimeScope();
            builder.RegisterType<PackageService>().As<IPackageService>().AsSelf().PropertiesAutowired().InstancePerDependency();
        }
    }
}
