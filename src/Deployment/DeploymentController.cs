/*
 * Deploys a stored package into ApplicationsDirectory/PackageId/Version and runs its
 * PreDeploy.ps1, Deploy.ps1 and PostDeploy.ps1 from that folder in that order. Each script gets
 * the variables as a separate dictionary and that folder as its working directory. Every output
 * line is forwarded to the activity log as Info. The first script that exits non-zero throws
 * ActivityFailedException, so the scripts after it do not run.
 */
using System.IO;
using Octopus.Shared.Activities;
using Octopus.Shared.Configuration;
using Octopus.Shared.Contracts;
using Octopus.Shared.Integration.Scripting;
using Octopus.Shared.Packages;
using Octopus.Tentacle.Deployment.Packages;

namespace Octopus.Tentacle.Deployment
{
    public interface IDeploymentController
    {
        void Execute(StoredPackage package, VariableDictionary variables, IActivityLog log);
    }

    /// <summary>
    /// Extracts the package into its folder under the applications folder, then runs the
    /// package's deployment scripts that are present, in order. A non-zero exit code fails it.
    /// </summary>
    public class DeploymentController : IDeploymentController
    {
        /// <summary>
        /// The array order is the run order.
        /// </summary>
        static readonly string[] Scripts = {"PreDeploy.ps1", "Deploy.ps1", "PostDeploy.ps1"};
        readonly ITentacleConfiguration configuration;
        readonly IPackageInstaller installer;
        readonly IScriptRunner scriptRunner;

        public DeploymentController(ITentacleConfiguration configuration, IPackageInstaller installer, IScriptRunner scriptRunner)
        {
            this.configuration = configuration;
            this.installer = installer;
            this.scriptRunner = scriptRunner;
        }

        public void Execute(StoredPackage package, VariableDictionary variables, IActivityLog log)
        {
            // For example, applications folder C:\Apps with package Web version 1.2.0 gives
            // C:\Apps\Web\1.2.0. Deploying the same version again extracts over the same folder,
            // and the installer overwrites the files already there.
            var directory = Path.Combine(configuration.ApplicationsDirectory, package.Metadata.PackageId, package.Metadata.Version);
            log.Info("Extracting package to: " + directory);
            installer.Install(package.FullPath, directory);

            foreach (var script in Scripts)
            {
                var path = Path.Combine(directory, script);
                if (!File.Exists(path)) continue;

                log.Info("Running script: " + script);
                var arguments = new ScriptArguments {ScriptFilePath = path, Variables = variables.AsDictionary(), WorkingDirectory = directory};
                // The handler is attached before Execute so that each line is logged while the
                // script is still running.
                arguments.OutputStream.Written += log.Info;
                var result = scriptRunner.Execute(arguments);
                if (result.ExitCode != 0)
                    throw new ActivityFailedException(script + " returned a non-zero exit code: " + result.ExitCode);
            }
        }
    }
}
