// Stand-in for the deployment server, which this machine lacks: a console client that calls the
// agent's WCF services with the server's certificate (server.pfx) and trusts only the agent's
// (agent.cer). The agent's address is http://localhost:10933/ unless AGENT_URL names another.
using System;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Security;
using System.Security.Cryptography.X509Certificates;
using System.Text.RegularExpressions;
using System.Threading;
using log4net;
using Octopus.Shared.Contracts;
using Octopus.Shared.Packages;
using Octopus.Shared.Security;

namespace Octopus.Server
{
    public static class Server
    {
        static readonly string Folder = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly X509Certificate2 ServerCertificate = new X509Certificate2(Path.Combine(Folder, "server.pfx"), string.Empty);
        static readonly Uri AgentUrl = new Uri(Environment.GetEnvironmentVariable("AGENT_URL") ?? "http://localhost:10933/");

        static int Main(string[] args)
        {
            try
            {
                var variables = args.Skip(args[0] == "deploy" ? 3 : 2).Select(a => a.Split(new[] {'='}, 2)).Select(a => new Variable(a[0], a[1])).ToList();
                switch (args[0])
                {
                    case "health":
                        var health = Connect<IHealthService>(AgentUrl).CheckHealth();
                        Console.WriteLine("Machine: {0}\nRunning as: {1}\nVersion: {2}", health.MachineName, health.RunningAs, health.Version);
                        return 0;
                    case "upload":
                        Upload(Connect<IPackageService>(AgentUrl), args[1]);
                        return 0;
                    case "script":
                        return RunJob(jobs => jobs.RunScript(new ScriptRequest {Script = File.ReadAllText(args[1]), Variables = variables}));
                    case "deploy":
                        return RunJob(jobs => jobs.DeployPackage(new DeploymentRequest {Package = new PackageMetadata {PackageId = args[1], Version = args[2]}, Variables = variables}));
                    case "upgrade":
                        Console.WriteLine("Ticket: " + Connect<IJobService>(AgentUrl).Upgrade().Reference);
                        Console.WriteLine(WaitForRestart(AgentUrl, TimeSpan.FromMinutes(2)) ? "The agent answers again." : "The agent did not come back.");
                        return 0;
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
                return 1;
            }
            Console.Error.WriteLine("Usage: Server health | upload FILE.nupkg | deploy ID VERSION [Name=Value ...] | script FILE.ps1 [Name=Value ...] | upgrade");
            return 2;
        }

        public static TContract Connect<TContract>(Uri agentUrl, X509Certificate2 clientCertificate = null)
        {
            var agentCertificate = new X509Certificate2(Path.Combine(Folder, "agent.cer"));
            var suffix = typeof(TContract).GetCustomAttributes(true).OfType<SuffixAttribute>().Single().Suffix;
            var address = new EndpointAddress(new Uri(agentUrl, suffix + "/"), EndpointIdentity.CreateX509CertificateIdentity(agentCertificate));
            var factory = new ChannelFactory<TContract>(Bindings.CreateDefault(), address);
            factory.Credentials.ClientCertificate.Certificate = clientCertificate ?? ServerCertificate;
            factory.Credentials.ServiceCertificate.DefaultCertificate = agentCertificate;
            factory.Credentials.ServiceCertificate.Authentication.CertificateValidationMode = X509CertificateValidationMode.Custom;
            factory.Credentials.ServiceCertificate.Authentication.CustomCertificateValidator = new CertificateValidator(new[] {agentCertificate.Thumbprint}, CertificateValidationDirection.ClientShouldValidateServer, LogManager.GetLogger("Server"));
            return factory.CreateChannel();
        }

        /// <summary>
        /// Sends the package in chunks of 64 KiB unless the agent already has it. Id and version
        /// come from the file name, such as Acme.Web.1.2.0.nupkg.
        /// </summary>
        public static PackageExistance Upload(IPackageService packages, string file)
        {
            var name = Regex.Match(Path.GetFileName(file), @"^(.+?)\.(\d+(\.\d+)*(-[^.]+)?)\.nupkg$");
            var bytes = File.ReadAllBytes(file);
            var metadata = new PackageMetadata {PackageId = name.Groups[1].Value, Version = name.Groups[2].Value, Size = bytes.Length, Hash = PackageStore.CalculateHash(file)};
            var existance = packages.BeginUpload(metadata);
            Console.WriteLine("{0} {1}: {2}", metadata.PackageId, metadata.Version, existance);
            if (existance == PackageExistance.MissingOrInvalid)
            {
                for (var offset = 0; offset < bytes.Length; offset += 65536)
                    packages.UploadChunk(bytes.Skip(offset).Take(65536).ToArray());
                packages.FinalizeUpload();
                Console.WriteLine("Uploaded {0} bytes.", bytes.Length);
            }
            return existance;
        }

        static int RunJob(Func<IJobService, JobTicket> start)
        {
            var status = RunJob(Connect<IJobService>(AgentUrl), start);
            Console.WriteLine("State: " + status.State);
            if (status.ErrorMessage != null) Console.WriteLine("Error: " + status.ErrorMessage);
            Console.WriteLine(status.Log);
            return status.State == JobQueueState.Complete ? 0 : 1;
        }

        /// <summary>
        /// Starts a job, polls its status until it ends, then completes it.
        /// </summary>
        public static JobStatus RunJob(IJobService jobs, Func<IJobService, JobTicket> start)
        {
            var ticket = start(jobs);
            Console.WriteLine("Ticket: " + ticket.Reference);
            while (true)
            {
                var status = jobs.CheckStatus(ticket);
                if (status.State == JobQueueState.Complete || status.State == JobQueueState.Errored)
                {
                    jobs.CompleteJob(ticket);
                    return status;
                }
                Thread.Sleep(500);
            }
        }

        /// <summary>
        /// Waits for the agent to stop answering, then for it to answer a health check again.
        /// </summary>
        public static bool WaitForRestart(Uri agentUrl, TimeSpan timeout)
        {
            var deadline = DateTime.UtcNow + timeout;
            var wentAway = false;
            while (DateTime.UtcNow < deadline)
            {
                try
                {
                    Connect<IHealthService>(agentUrl).CheckHealth();
                    if (wentAway) return true;
                }
                catch (Exception)
                {
                    wentAway = true;
                }
                Thread.Sleep(250);
            }
            return false;
        }
    }
}
