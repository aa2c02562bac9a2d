/*
 * Turns incoming requests into queued jobs and lets callers follow them by ticket. Each request
 * method makes a new Guid ticket, wraps the request in a job, adds the job to storage and enqueues
 * the state that Add returned, so Add must come first. CheckStatus reads the state back by the
 * ticket's Reference, and CompleteJob removes it from storage.
 */
using System;
using log4net;
using Octopus.Shared.Contracts;
using Octopus.Tentacle.Services.Jobs.Deployment;
using Octopus.Tentacle.Services.Jobs.Script;
using Octopus.Tentacle.Services.Jobs.Upgrade;

namespace Octopus.Tentacle.Services.Jobs
{
    public class JobService : IJobService
    {
        private readonly IJobQueue jobQueue;
        private readonly IJobStorage jobStorage;
        private readonly ILog log;

        public JobService(IJobQueue jobQueue, IJobStorage jobStorage, ILog log)
        {
            this.jobQueue = jobQueue;
            this.jobStorage = jobStorage;
            this.log = log;
        }

        public JobTicket DeployPackage(DeploymentRequest request)
        {
            log.InfoFormat("Deploying package: '{0}', version '{1}'", request.Package.PackageId, request.Package.Version);
            var ticket = new JobTicket(Guid.NewGuid());
            var job = new DeployPackageJob(ticket, request.Package, request.Variables);
            // The queue gets this state, and CheckStatus later looks up the state stored under the
            // same ticket Guid.
            var jobState = jobStorage.Add(job);
            jobQueue.Enqueue(jobState);
            return ticket;
        }

        public JobTicket RunScript(ScriptRequest request)
        {
            log.InfoFormat("Running script");
            var ticket = new JobTicket(Guid.NewGuid());
            var job = new ScriptJob(ticket, request.Script, request.Variables);
            var jobState = jobStorage.Add(job);
            jobQueue.Enqueue(jobState);
            return ticket;
        }

        public JobTicket Upgrade()
        {
            var ticket = new JobTicket(Guid.NewGuid());
            var job = new UpgradeJob(ticket);
            var jobState = jobStorage.Add(job);
            jobQueue.Enqueue(jobState);
            return ticket;
        }

        public JobStatus CheckStatus(JobTicket ticket)
        {
            var jobState = jobStorage.Find(ticket.Reference);
            return new JobStatus {ErrorMessage = jobState.ErrorMessage, State = jobState.State, Log = jobState.Log.GetLog()};
        }

        public void CompleteJob(JobTicket ticket)
        {
            // Removal is up to the caller; nothing in this class drops finished jobs otherwise.
            this.jobStorage.Remove(ticket.Reference);
        }
    }
}
