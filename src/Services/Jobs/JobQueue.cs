/*
 * Runs queued jobs one at a time on a thread-pool worker launched by Start. Enqueue adds a job
 * under a lock and signals an event, and the worker waits on that event when the queue is empty.
 * The worker takes the next state, finds an executor registered for the job's runtime type, and
 * moves the state through Running to Complete or Errored. A failing job is logged and recorded on
 * its state, and the loop goes on.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Autofac.Features.Indexed;
using Octopus.Shared.Contracts;
using Octopus.Shared.Util;
using log4net;

namespace Octopus.Tentacle.Services.Jobs
{
    public class JobQueue : IJobQueue
    {
        private readonly object @lock = new object();
        private readonly Queue<JobState> queue = new Queue<JobState>(); 
        private readonly IIndex<Type, IJobExecutor> jobExecutors;
        private readonly ILog log;
        private readonly AutoResetEvent queueAddedSignal = new AutoResetEvent(false);

        public JobQueue(IIndex<Type, IJobExecutor> jobExecutors, ILog log)
        {
            this.jobExecutors = jobExecutors;
            this.log = log;
        }

        public void Enqueue(JobState job)
        {
            lock (@lock)
            {
                queue.Enqueue(job);
                // Wakes the worker if it is waiting on an empty queue.
                queueAddedSignal.Set();
            }
        }

        public void Start()
        {
            // Each call queues another worker loop draining the same queue.
            ThreadPool.QueueUserWorkItem(RunDeploymentsOnBackgroundThread);
        }

        void RunDeploymentsOnBackgroundThread(object ignored)
        {
            while (true)
            {
                if (queue.Count == 0)
                    queueAddedSignal.WaitOne();

                JobState next;

                lock (@lock)
                {
                    next = queue.Dequeue();
                    // The event is cleared after taking an item. Items still queued are found
                    // through the Count check on the next pass, so they do not wait for a fresh
                    // signal.
                    queueAddedSignal.Reset();
                }

                // A state with no job, built from a ticket alone, is dequeued and dropped without
                // any state change.
                if (next.Job != null)
                {
                    var jobType = next.Job.GetType();

                    IJobExecutor executor;
                    if (!jobExecutors.TryGetValue(jobType, out executor))
                    {
                        log.Error("Could not find a job executor for job type: " + jobType.FullName);
                        next.ErrorMessage = "This job type is not supported.";
                        next.ChangeState(JobQueueState.Errored);
                        // Only this job fails; the worker goes on with the next job.
                        continue;
                    }

                    bool success = false;

                    // Running is set before the executor starts, so pollers can see progress; this
                    // state does not release waiters.
                    next.ChangeState(JobQueueState.Running);

                    // The dynamic casts pick the executor's typed Execute overload at run time
                    // from the job's concrete type, for example
                    // ScriptJobExecutor.Execute(ScriptJob, JobState).
                    try
                    {
                        ((dynamic)executor).Execute((dynamic)next.Job, next);
                        success = true;
                    }
                    catch (Exception ex)
                    {
                        log.Error("Error while executing job: " + ex.Message, ex);
                        // The error goes to the job's own log before ChangeState, because reaching
                        // Errored disposes that log.
                        next.Log.Error(ex);
                        next.ErrorMessage = ex.GetErrorSummary();
                    }

                    next.ChangeState(success ? JobQueueState.Complete : JobQueueState.Errored);
                }
            }
        }
    }
}
