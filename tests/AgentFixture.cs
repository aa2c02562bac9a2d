/*
 * Builds the agent's container as Program does, starts its job queue and then its service hosts,
 * and gives the container, configuration and base URL to the test classes of the "agent"
 * collection. xUnit makes one fixture for that collection and disposes it after the collection's
 * last test. Parallelization is turned off for the whole assembly, so tests in different
 * collections never run at the same time.
 */
using System;
using Autofac;
using Octopus.Shared.Configuration;
using Octopus.Tentacle;
using Octopus.Tentacle.Services;
using Octopus.Tentacle.Services.Jobs;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Agent.Tests
{
    /// <summary>
    /// The agent in the test process, joined as Program joins it, with its hosts open.
    /// </summary>
    public class AgentFixture : IDisposable
    {
        public readonly IContainer Container = Program.BuildContainer();
        public readonly ITentacleConfiguration Configuration;
        public readonly Uri Url;

        public AgentFixture()
        {
            Container.Resolve<IJobQueue>().Start();
            Container.Resolve<IServiceHostStarter>().Start();
            Configuration = Container.Resolve<ITentacleConfiguration>();
            Url = new Uri("http://" + Configuration.ServicesHostName + ":" + Configuration.ServicesPortNumber + "/");
        }

        public void Dispose()
        {
            // Stops the hosts, as TentacleService.OnStop does, before the container that owns them
            // is disposed.
            Container.Resolve<IServiceHostStarter>().Stop();
            Container.Dispose();
        }
    }

    [CollectionDefinition("agent")]
    public class AgentCollection : ICollectionFixture<AgentFixture>
    {
    }
}
