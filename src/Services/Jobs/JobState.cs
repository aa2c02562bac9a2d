/*
 * Tracks one job's ticket, job, log and queue state, and lets threads block until the job
 * finishes. Reaching Complete or Errored sets a manual-reset event, so every current and later
 * WaitForCompletion call returns, and it closes the log file.
 */
using System;
using System.Threading;
using Octopus.Shared.Activities;
using Octopus.Shared.Contracts;
using Octopus.Tentacle.Diagnostics;

namespace Octopus.Tentacle.Services.Jobs
{
    public class JobState : IDisposable
    {
        private readonly JobTicket ticket;
        private readonly IJob job;
        private readonly TentacleLog log;
        private JobQueueState state;
        private readonly ManualResetEvent finished = new ManualResetEvent(false);

        public JobState(IJob job, string logPath)
        {
            ticket = job.Ticket;
            this.job = job;
            log = new TentacleLog(logPath);
        }

        /// <summary>
        /// Builds a state for a ticket with no job, as InMemoryJobStorage does for unknown ids, so
        /// Job stays null.
        /// </summary>
        public JobState(JobTicket ticket, string logPath)
        {
            this.ticket = ticket;
            log = new TentacleLog(logPath);
        }

        public JobTicket Ticket
        {
            get { return ticket; }
        }

        public IJob Job
        {
            get { return job; }
        }

        public JobQueueState State
        {
            get { return state; }
        }

        public IActivityLog Log
        {
            get { return log; }
        }

        /// <summary>
        /// Set by JobQueue when no executor matches the job or when execution throws.
        /// </summary>
        public string ErrorMessage { get; set; }

        public void ChangeState(JobQueueState newState)
        {
            state = newState;
            // Other states only record the value. The two terminal states also release waiters and
            // close the log, so nothing should be written to Log after them.
            if (state == JobQueueState.Complete || state == JobQueueState.Errored)
            {
                finished.Set();
                Dispose();
            }
        }

        public void WaitForCompletion()
        {
            finished.WaitOne();
        }

        public void Dispose()
        {
            log.Dispose();
        }
    }
}
