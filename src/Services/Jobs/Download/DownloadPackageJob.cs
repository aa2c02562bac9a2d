/*
 * Holds one package download request: the job ticket, the package to fetch, the feed to fetch it
 * from, and whether to bypass the cache. All values are fixed at construction, and the executor
 * reads them back through the properties.
 */
using System;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Services.Jobs.Download
{
    public class DownloadPackageJob : IJob
    {
        private readonly JobTicket ticket;
        private readonly PackageMetadata package;
        private readonly NuGetFeedProperties feed;
        private readonly bool forceDownload;

        public DownloadPackageJob(JobTicket ticket, PackageMetadata package, NuGetFeedProperties feed, bool forceDownload)
        {
            this.ticket = ticket;
            this.package = package;
            this.feed = feed;
            this.forceDownload = forceDownload;
        }

        public JobTicket Ticket
        {
            get { return ticket; }
        }

        public NuGetFeedProperties Feed
        {
            get { return feed; }
        }

        public PackageMetadata Package
        {
            get { return package; }
        }

        /// <summary>
        /// When true, the executor passes PackageCachePolicy.Reload instead of reusing a cached
        /// copy.
        /// </summary>
        public bool ForcePackageDownload
        {
            get { return forceDownload; }
        }

        /// <summary>
        /// For example, package id Foo at version 1.0 gives "Download package: Foo, version 1.0".
        /// </summary>
        public override string ToString()
        {
            return string.Format("Download package: {0}, version {1}", Package.PackageId, Package.Version);
        }
    }
}
