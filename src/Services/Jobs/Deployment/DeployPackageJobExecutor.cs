/*
 * Runs a queued deployment by loading the package from the store, wrapping the job's variables in
 * a dictionary, and handing both to the deployment controller together with the job's log.
 * Exceptions are not caught here; JobQueue records them and marks the job errored.
 */
using Octopus.Shared.Contracts;
using Octopus.Shared.Packages;
using Octopus.Tentacle.Deployment;

namespace Octopus.Tentacle.Services.Jobs.Deployment
{
    public class DeployPackageJobExecutor : IJobExecutor<DeployPackageJob>
    {
        private readonly IDeploymentController controller;
        private readonly IPackageStore store;

        public DeployPackageJobExecutor(IDeploymentController controller, IPackageStore store)
        {
            // Null dependencies fail at construction rather than at the first job.
            Guard.ArgumentNotNull(controller, "controller");
            Guard.ArgumentNotNull(store, "store");
            
            this.controller = controller;
            this.store = store;
        }

        public void Execute(DeployPackageJob job, JobState state)
        {
            var package = store.GetPackage(job.Package);
            var variables = new VariableDictionary(job.Variables);

            controller.Execute(package, variables, state.Log);
        }
    }
}
