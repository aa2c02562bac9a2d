/*
 * Immutable job describing a package deployment: its ticket, the package metadata and the
 * variables to apply. JobQueue picks its executor by this exact runtime type.
 */
using System;
using System.Collections.Generic;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Services.Jobs.Deployment
{
    public class DeployPackageJob : IJob
    {
        private readonly JobTicket ticket;
        private readonly PackageMetadata package;
        private readonly IList<Variable> variables;

        public DeployPackageJob(JobTicket ticket, PackageMetadata package, IList<Variable> variables)
        {
            this.ticket = ticket;
            this.package = package;
            this.variables = variables;
        }

        public JobTicket Ticket
        {
            get { return ticket; }
        }

        public IList<Variable> Variables
        {
            get { return variables; }
        }

        public PackageMetadata Package
        {
            get { return package; }
        }

        public override string ToString()
        {
            // Produces text such as "Deploy package: MyApp, version 1.2.0" from the package's id
            // and version.
            return string.Format("Deploy package: {0}, version {1}", this.Package.PackageId, this.Package.Version);
        }
    }
}
