/*
 * Calls the agent's health service through the server stub's client. A call with the default
 * server certificate must return this machine's name, the current user and a fixed version. A call
 * with any other client certificate must fail with a communication error.
 */
using System;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.ServiceModel;
using Octopus.Server;
using Octopus.Shared.Contracts;
using Xunit;

namespace Agent.Tests
{
    [Collection("agent")]
    public class HealthTests
    {
        readonly AgentFixture agent;

        public HealthTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        [Fact]
        public void TrustedServerGetsTheHealthOfTheAgent()
        {
            var health = Server.Connect<IHealthService>(agent.Url).CheckHealth();

            Assert.Equal(Environment.MachineName, health.MachineName);
            // Contains rather than Equal, so RunningAs may carry more than the bare user name.
            Assert.Contains(Environment.UserName, health.RunningAs);
            // The expected version is fixed, so it has to change whenever the version the agent
            // reports changes.
            Assert.Equal("3.13.10.0", health.Version);
        }

        [Fact]
        public void ClientWithAnUntrustedCertificateIsRefused()
        {
            // The agent's own certificate is used here as a client certificate other than
            // server.pfx, which the test expects the agent to refuse.
            var untrusted = new X509Certificate2(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "agent.pfx"), string.Empty);

            Assert.ThrowsAny<CommunicationException>(() => Server.Connect<IHealthService>(agent.Url, untrusted).CheckHealth());
        }
    }
}
