/*
 * Entry point and composition root. Main turns on log4net's basic console logging and builds the
 * Autofac container. With no arguments it hands the job queue and service host starter to the
 * Windows service runtime. Otherwise it resolves the command registered under the first argument,
 * parses the rest into that command's options and runs it. Any exception is written to standard
 * error as its message chain and gives exit code 1. The configuration and service host starter are
 * registered as singletons, so every resolution in one container shares them.
 */
using System;
using System.Linq;
using Autofac;
using log4net;
using log4net.Config;
using Octopus.Shared.Configuration;
using Octopus.Shared.Integration.Scripting;
using Octopus.Shared.Packages;
using Octopus.Shared.Startup;
using Octopus.Shared.Util;
using Octopus.Tentacle.Commands;
using Octopus.Tentacle.Deployment.Packages;
using Octopus.Tentacle.Services;
using Octopus.Tentacle.Services.Health;
using Octopus.Tentacle.Services.Jobs;
using Octopus.Tentacle.Services.Jobs.Deployment;
using Octopus.Tentacle.Services.Jobs.Script;
using Octopus.Tentacle.Services.Jobs.Upgrade;

namespace Octopus.Tentacle
{
    public static class Program
    {
        public const string ServiceName = "Octopus Tentacle";

        /// <summary>
        /// The first argument names the command, the rest are its options. With no argument the
        /// agent runs as the Windows service.
        /// </summary>
        public static int Main(string[] args)
        {
            BasicConfigurator.Configure();
            try
            {
                // Disposing the container on either path also disposes the disposable components
                // it created.
                using (var container = BuildContainer())
                {
                    if (args.Length == 0)
                    {
                        System.ServiceProcess.ServiceBase.Run(new TentacleService(container.Resolve<IJobQueue>(), container.Resolve<IServiceHostStarter>()));
                        return 0;
                    }

                    // Leading dashes and slashes are stripped, so agent, --agent and /agent all
                    // pick the command named agent. An unregistered name makes ResolveNamed throw,
                    // which ends in exit code 1.
                    var command = container.ResolveNamed<ICommand>(args[0].TrimStart('-', '/'));
                    command.Options.Parse(args.Skip(1));
                    command.Execute();
                    return 0;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.GetErrorSummary());
                return 1;
            }
        }

        public static IContainer BuildContainer()
        {
            var builder = new ContainerBuilder();
            builder.RegisterModule<HealthModule>();
            builder.RegisterModule<JobsModule>();
            builder.RegisterModule<PackagesModule>();
            builder.RegisterModule<DeploymentModule>();
            builder.RegisterModule<ScriptModule>();
            builder.RegisterModule<UpgradeModule>();

            builder.Register(c => LogManager.GetLogger("Octopus.Tentacle")).As<ILog>();
            builder.RegisterType<TentacleConfiguration>().As<ITentacleConfiguration>().SingleInstance();
            builder.RegisterType<OctopusPhysicalFileSystem>().As<IOctopusFileSystem>();
            builder.RegisterType<PackageStore>().As<IPackageStore>();
            builder.RegisterType<PowerShellScriptRunner>().As<IScriptRunner>();
            builder.RegisterType<ServiceInstaller>().As<IServiceInstaller>();
            builder.RegisterType<ServiceHostStarter>().As<IServiceHostStarter>().SingleInstance();

            builder.RegisterType<AgentCommand>().Named<ICommand>("agent");
            // Each of these command types receives ServiceName through its constructor parameter
            // named defaultName.
            builder.RegisterType<InstallCommand>().Named<ICommand>("install").WithParameter("defaultName", ServiceName);
            builder.RegisterType<ReconfigureCommand>().Named<ICommand>("reconfigure").WithParameter("defaultName", ServiceName);
            builder.RegisterType<RestartCommand>().Named<ICommand>("restart").WithParameter("defaultName", ServiceName);
            builder.RegisterType<UninstallCommand>().Named<ICommand>("uninstall").WithParameter("defaultName", ServiceName);
            return builder.Build();
        }
    }
}
