/*
 * Keeps job states in a dictionary keyed by ticket reference and guarded by a lock. Each job gets
 * a log file named after its ticket in the configured logs directory. Finding an unknown id never
 * returns null.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Octopus.Shared.Configuration;
using Octopus.Shared.Contracts;
using Octopus.Shared.Util;

namespace Octopus.Tentacle.Services.Jobs
{
    public class InMemoryJobStorage : IJobStorage
    {
        private readonly string logsDirectory;
        private readonly Dictionary<Guid, JobState> jobs = new Dictionary<Guid, JobState>();
        private readonly object @lock = new object();

        public InMemoryJobStorage(ITentacleConfiguration tentacleConfiguration, IOctopusFileSystem fileSystem)
        {
            logsDirectory = tentacleConfiguration.LogsDirectory;
            // Creating the directory up front lets each JobState open its log file there without
            // further checks.
            fileSystem.EnsureDirectoryExists(logsDirectory);
        }

        public JobState Add(IJob job)
        {
            // The state, and so its log file, is created outside the lock. A second Add with the
            // same reference replaces the stored state.
            var state = CreateJob(job.Ticket.Reference, job);
            lock (@lock)
            jobs[job.Ticket.Reference] = state;
            return state;
        }

        public JobState Find(Guid id)
        {
            lock (@lock)
            {
                JobState state;
                if (jobs.TryGetValue(id, out state))
                    return state;

                // Return a fake job that will report as complete
                state = CreateJob(id);
                // A ticket-only state has no job, and completing it closes its log at once, so
                // callers waiting on it return immediately.
                state.ChangeState(JobQueueState.Complete);
                return state;
            }
        }
        
        public void Remove(Guid id)
        {
            lock (@lock)
            {
                // Removing an unknown id does nothing.
                if (jobs.ContainsKey(id))
                    jobs.Remove(id);
            }
        }
    
        private JobState CreateJob(Guid ticket, IJob job = null)
        {
            // For a reference r the log path is "<logsDirectory>/r.log", so Find reopens the same
            // file that a real job with that ticket used.
            var logFile = Path.Combine(logsDirectory, ticket + ".log");
            if (job != null)
                return new JobState(job, logFile);
            return new JobState(new JobTicket(ticket), logFile);
        }
    }
}
