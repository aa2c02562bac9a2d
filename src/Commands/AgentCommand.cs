/*
 * Runs the agent in the foreground. It waits the optional delay, then starts the job queue and
 * then the service hosts. It then blocks the calling thread until Ctrl+C and stops the service
 * hosts before returning.
 */
using System;
using System.Threading;
using Octopus.Shared.Startup;
using Octopus.Tentacle.Services;
using Octopus.Tentacle.Services.Jobs;

namespace Octopus.Tentacle.Commands
{
    /// <summary>
    /// Runs the agent in this console until Ctrl+C: the job queue and the hosted services.
    /// </summary>
    public class AgentCommand : ICommand
    {
        readonly IJobQueue jobQueue;
        readonly IServiceHostStarter serviceHostStarter;
        /// <summary>
        /// Stays zero unless --wait is given, and Thread.Sleep(0) returns at once. A value that is
        /// not a whole number makes int.Parse throw while the options are being parsed.
        /// </summary>
        int wait;

        public AgentCommand(IJobQueue jobQueue, IServiceHostStarter serviceHostStarter)
        {
            this.jobQueue = jobQueue;
            this.serviceHostStarter = serviceHostStarter;
        }

        public OptionSet Options
        {
            get
            {
                return new OptionSet
                {
                    { "wait=", "Milliseconds to wait before starting", v => wait = int.Parse(v) },
                };
            }
        }

        public void Execute()
        {
            Thread.Sleep(wait);
            jobQueue.Start();
            serviceHostStarter.Start();

            var stop = new ManualResetEvent(false);
            Console.CancelKeyPress += (sender, e) =>
            {
                // Cancelling the event keeps the process running, so Execute gets past WaitOne and
                // reaches the Stop call below.
                e.Cancel = true;
                stop.Set();
            };
            Console.WriteLine("Press Ctrl+C to stop the agent.");
            stop.WaitOne();
            serviceHostStarter.Stop();
        }
    }
}
