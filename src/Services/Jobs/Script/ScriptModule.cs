/*
 * Registers ScriptJobExecutor in the executor index under typeof(ScriptJob), creating a new
 * instance per resolve.
 */
using Autofac;

namespace Octopus.Tentacle.Services.Jobs.Script
{
    public class ScriptModule : Autofac.Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<ScriptJobExecutor>()
                   .Keyed<IJobExecutor>(typeof(ScriptJob))
                   .InstancePerDependency();
        }
    }
}
