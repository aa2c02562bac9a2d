/*
 * Drives the agent's job pipeline. Most tests start a script or deployment over WCF through
 * Server.RunJob, which polls until the job is Complete or Errored, completes it, and returns the
 * final status. The asserts then read that status's state, error message and log. One test
 * bypasses WCF and puts jobs straight into storage and the queue from the shared container. The
 * last test checks TentacleLog on a file of its own.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Threading;
using Autofac;
using Octopus.Server;
using Octopus.Shared.Contracts;
using Octopus.Tentacle.Diagnostics;
using Octopus.Tentacle.Services.Jobs;
using Octopus.Tentacle.Services.Jobs.Script;
using Xunit;

namespace Agent.Tests
{
    [Collection("agent")]
    public class JobTests
    {
        readonly AgentFixture agent;

        public JobTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        /// <summary>
        /// The params array becomes the request's Variables, so a call with no variables sends an
        /// empty array.
        /// </summary>
        JobStatus RunScript(string script, params Variable[] variables)
        {
            return Server.RunJob(Server.Connect<IJobService>(agent.Url), jobs => jobs.RunScript(new ScriptRequest {Script = script, Variables = variables}));
        }

        [Fact]
        public void ScriptGetsEvaluatedVariables()
        {
            // Greeting refers to Name with #{Name}. The log shows "Hello World" only if that
            // reference is substituted before the script reads Greeting from its environment.
            var status = RunScript("Write-Output \"Greeting: $env:Greeting\"", new Variable("Name", "World"), new Variable("Greeting", "Hello #{Name}"));

            Assert.Equal(JobQueueState.Complete, status.State);
            Assert.Contains("Greeting: Hello World", status.Log);
            Assert.Contains("PowerShell exit code: 0", status.Log);
        }

        [Fact]
        public void ScriptThatExitsWithThreeErrors()
        {
            var status = RunScript("exit 3");

            Assert.Equal(JobQueueState.Errored, status.State);
            Assert.Contains("exit code: 3", status.ErrorMessage);
        }

        [Fact]
        public void PrintedVariablesLeaveOutSecrets()
        {
            // PrintVariables asks for the variables to be written to the log. Site must appear
            // with its value, while the password's value must not appear anywhere in the log.
            var status = RunScript("exit 0", new Variable(SpecialVariables.PrintVariables, "true"), new Variable("DatabasePassword", "s3cr3t"), new Variable("Site", "Shop"));

            Assert.Contains("[Site] = 'Shop'", status.Log);
            Assert.DoesNotContain("s3cr3t", status.Log);
        }

        /// <summary>
        /// A job type defined only in this test, so the queue meets a job for which it has no
        /// executor.
        /// </summary>
        class UnknownJob : IJob
        {
            public JobTicket Ticket { get; set; }
        }

        [Fact]
        public void JobWithoutExecutorErrorsAndTheNextJobRuns()
        {
            var storage = agent.Container.Resolve<IJobStorage>();
            var queue = agent.Container.Resolve<IJobQueue>();
            var unknown = storage.Add(new UnknownJob {Ticket = new JobTicket(Guid.NewGuid())});
            // Both jobs are added to storage first; the objects returned are the ones whose State
            // is read below.
            var next = storage.Add(new ScriptJob(new JobTicket(Guid.NewGuid()), "exit 0", new List<Variable>()));
            queue.Enqueue(unknown);
            // The jobs are queued in this order, so next runs only after unknown. Its completion
            // shows the queue kept going after the failure.
            queue.Enqueue(next);

            // Waits at most 600 × 100 ms = 60 s and stops early once next is Complete. If time
            // runs out, the asserts fail.
            for (var i = 0; i < 600 && next.State != JobQueueState.Complete; i++)
                Thread.Sleep(100);

            Assert.Equal(JobQueueState.Errored, unknown.State);
            Assert.Equal(JobQueueState.Complete, next.State);
        }

        [Fact]
        public void UploadedPackageIsDeployedAndItsScriptRuns()
        {
            string id;
            var file = PackageTests.CreatePackage(0, out id);
            using (var zip = ZipFile.Open(file, ZipArchiveMode.Update))
            {
                using (var writer = new StreamWriter(zip.CreateEntry("content/readme.txt").Open())) writer.Write("readme");
                using (var writer = new StreamWriter(zip.CreateEntry("Deploy.ps1").Open())) writer.Write("Write-Output \"Deploying to $env:Target\"");
            }
            // Uploaded before the deploy request, which names the same id and version 1.0.0.
            Server.Upload(Server.Connect<IPackageService>(agent.Url), file);

            var status = Server.RunJob(Server.Connect<IJobService>(agent.Url), jobs => jobs.DeployPackage(new DeploymentRequest {Package = new PackageMetadata {PackageId = id, Version = "1.0.0"}, Variables = new[] {new Variable("Target", "Staging")}}));

            Assert.Equal(JobQueueState.Complete, status.State);
            // The package's content folder is expected to be extracted under
            // ApplicationsDirectory/id/1.0.0.
            Assert.True(File.Exists(Path.Combine(agent.Configuration.ApplicationsDirectory, id, "1.0.0", "content", "readme.txt")));
            Assert.Contains("Deploying to Staging", status.Log);
        }

        [Fact]
        public void DeployingAPackageNeverUploadedErrors()
        {
            // No upload was made for Missing 1.0.0; only the Errored state is asserted.
            var status = Server.RunJob(Server.Connect<IJobService>(agent.Url), jobs => jobs.DeployPackage(new DeploymentRequest {Package = new PackageMetadata {PackageId = "Missing", Version = "1.0.0"}}));

            Assert.Equal(JobQueueState.Errored, status.State);
        }

        [Fact]
        public void OverwrittenLineIsReplacedByAShorterOne()
        {
            var path = Path.GetTempFileName();
            using (var log = new TentacleLog(path))
            {
                log.Info("Starting");
                log.Info("Progress 10% of the package");
                // The shorter "Done" replaces the longer progress line. Exactly two lines must
                // remain, and no tail of the old line may be left after "Done".
                log.OverwritePrevious().Info("Done");

                var lines = log.GetLog().TrimEnd().Split('\n');
                Assert.Equal(2, lines.Length);
                // Each line is trimmed and checked only at its end, so any prefix before the
                // message and any trailing whitespace do not matter.
                Assert.EndsWith("Starting", lines[0].TrimEnd());
                Assert.EndsWith("Done", lines[1].TrimEnd());
            }
            // Deleted after the using block has disposed the log.
            File.Delete(path);
        }
    }
}
