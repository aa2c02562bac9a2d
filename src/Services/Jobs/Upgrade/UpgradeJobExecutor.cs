using System;
using System.Diagnostics;
using System.Reflection;
using System.Threading;
using Octopus.Shared.Startup;
using Octopus.Shared.Util;
using log4net;
using Process = System.Diagnostics.Process;

namespace Octopus.Tentacle.Services.Jobs.Upgrade
{
    public class UpgradeJobExecutor : IJobExecutor<UpgradeJob>
    {
        private readonly ILog log;
        private readonly IServiceInstaller serviceInstaller;

        public UpgradeJobExecutor(ILog log, IServiceInstaller serviceInstaller)
        {
            this.log = log;
            this.serviceInstaller = serviceInstaller;
        }

        public void Execute(UpgradeJob job, JobState state)
        {
            log.Info("Octopus agent is shutting down as part of an upgrade.");

            // A console session relaunches the agent executable directly. A Windows service
            // restarts itself through the command line instead.
            if (Environment.UserInteractive)
            {
                RestartInteractiveService();
            }
            else
            {
                // wait for 3 seconds before we restart to ensure the HTTP response is sent to Server before we kill the service
                Thread.Sleep(3000);
                RestartWindowsService();
            }
        }

        private void RestartInteractiveService()
        {
            var path = serviceInstaller.GetExecutable(Program.ServiceName);
            // The relaunched agent is told to wait 3000 ms, which gives this process time to exit.
            Process.Start(path, "agent /wait=3000");
            Environment.Exit(0); //need to kill self, otherwise install target will block and never return control to us
        }

        private static void RestartWindowsService()
        {
            var path = typeof (UpgradeJobExecutor).Assembly.FullLocalPath();
            // A new process is started with /restart so it can restart this service after the
            // current process has exited.
            Process.Start(path, "/restart");
            Environment.Exit(0); //need to kill self, otherwise install target will block and never return control to us
        }
    }
}
