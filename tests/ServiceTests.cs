/*
 * Runs the built agent as separate mono processes from a copy in a new temporary folder. The
 * copy's config has every 10933 replaced by 10934, so it does not clash with the fixture's agent.
 * Service control goes to the sc found first on PATH. xUnit creates a new instance for each test,
 * so the constructor and Dispose wrap every test with its own folder and services directory.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Octopus.Server;
using Octopus.Shared.Contracts;
using Xunit;

namespace Agent.Tests
{
    /// <summary>
    /// Runs the program's service commands as a user would, on a copy of the agent that listens on
    /// another port, with stubs/sc on the PATH as the service control manager.
    /// </summary>
    public class ServiceTests : IDisposable
    {
        readonly string folder = Path.Combine(Path.GetTempPath(), "agent-" + Guid.NewGuid().ToString("N"));
        readonly Uri url = new Uri("http://localhost:10934/");

        public ServiceTests()
        {
            var stubs = AppDomain.CurrentDomain.BaseDirectory;
            while (!File.Exists(Path.Combine(stubs, "stubs", "sc"))) stubs = Path.GetDirectoryName(stubs.TrimEnd('/'));
            // Prepended with the Unix ':' separator so this sc wins. Both variables are set on
            // this process, so the agent and sc processes it starts inherit them.
            Environment.SetEnvironmentVariable("PATH", Path.Combine(stubs, "stubs") + ":" + Environment.GetEnvironmentVariable("PATH"));
            // Dispose later treats each directory under folder/services as a service to stop.
            Environment.SetEnvironmentVariable("SC_HOME", Path.Combine(folder, "services"));

            Directory.CreateDirectory(folder);
            foreach (var file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            var config = Path.Combine(folder, "Agent.exe.config");
            File.WriteAllText(config, File.ReadAllText(config).Replace("10933", "10934"));
        }

        static int Run(string program, string arguments, out string output)
        {
            var startInfo = new ProcessStartInfo(program, arguments) {UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true};
            using (var process = Process.Start(startInfo))
            {
                // stderr is read in the background while stdout is read to its end, so neither
                // pipe can fill up and stall the child. The output is stdout followed by stderr.
                var error = process.StandardError.ReadToEndAsync();
                output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        int Agent(string arguments, out string output)
        {
            // The program path is quoted so a space in the temp path stays in one argument.
            return Run("mono", "\"" + Path.Combine(folder, "Agent.exe") + "\" " + arguments, out output);
        }

        string Sc(string verb, string name)
        {
            string output;
            Run("sc", verb + " \"" + name + "\"", out output);
            return output;
        }

        void WaitForHealth()
        {
            // Up to 121 tries, 500 ms apart (about 60 s). At i = 120 the filter is false, so the
            // last exception escapes and fails the test.
            for (var i = 0; ; i++)
            {
                try
                {
                    Server.Connect<IHealthService>(url).CheckHealth();
                    return;
                }
                catch (Exception) when (i < 120)
                {
                    Thread.Sleep(500);
                }
            }
        }

        [Fact]
        public void InstallRecordsTheAgentAndUninstallRemovesIt()
        {
            string output;
            // The service name given is only spaces. The record is expected under "Octopus
            // Tentacle", holding the quoted path of the copied Agent.exe.
            Assert.Equal(0, Agent("install \"--serviceName=  \"", out output));
            Assert.Contains("\"" + Path.Combine(folder, "Agent.exe") + "\"", Sc("qc", "Octopus Tentacle"));

            Assert.Equal(0, Agent("uninstall", out output));
            // After uninstall, sc's answer must contain 1060 for the service. A second uninstall
            // must then fail with the message "The specified service does not exist".
            Assert.Contains("1060", Sc("qc", "Octopus Tentacle"));
            Assert.NotEqual(0, Agent("uninstall", out output));
            Assert.Contains("The specified service does not exist", output);
        }

        [Fact]
        public void RestartRunsTheServiceWhichAnswers()
        {
            string output;
            Agent("install --serviceName Second", out output);

            // The slash form with '=' must also be accepted. The service must then be RUNNING and
            // answer health checks on port 10934.
            Assert.Equal(0, Agent("/restart /serviceName=Second", out output));
            Assert.Contains("RUNNING", Sc("query", "Second"));
            WaitForHealth();
        }

        [Fact]
        public void UpgradeRestartsTheServiceInANewProcess()
        {
            string output;
            Agent("install", out output);
            Agent("restart", out output);
            WaitForHealth();
            // The PID line is taken before the upgrade. A different PID line after the restart
            // shows the agent came back in a new process.
            var before = Sc("query", "Octopus Tentacle").Split('\n').Single(l => l.Contains("PID"));

            Assert.NotNull(Server.Connect<IJobService>(url).Upgrade());
            Assert.True(Server.WaitForRestart(url, TimeSpan.FromMinutes(2)));
            Assert.NotEqual(before, Sc("query", "Octopus Tentacle").Split('\n').Single(l => l.Contains("PID")));
        }

        public void Dispose()
        {
            // Stops each service the test recorded, so no agent is left listening on 10934, and
            // then removes the whole copy.
            foreach (var service in Directory.Exists(Path.Combine(folder, "services")) ? Directory.GetDirectories(Path.Combine(folder, "services")) : new string[0])
                Sc("stop", Path.GetFileName(service));
            Directory.Delete(folder, true);
        }
    }
}
