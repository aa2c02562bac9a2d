/*
 * Runs a DownloadPackageJob through the injected downloader. The job's force flag picks reload or
 * cache-first. The downloaded file's path, hash and size are then recorded as job results.
 */
using Octopus.Shared;
using Octopus.Shared.Contracts;
using Octopus.Shared.Packages;

namespace Octopus.Tentacle.Services.Jobs.Download
{
    public class DownloadPackageJobExecutor : IJobExecutor<DownloadPackageJob>
    {
        readonly IPackageDownloader downloader;

        public DownloadPackageJobExecutor(IPackageDownloader downloader)
        {
            // Rejects a null downloader at construction, so Execute never runs without one.
            Guard.ArgumentNotNull(downloader, "downloader");

            this.downloader = downloader;
        }

        public void Execute(DownloadPackageJob job, JobState state)
        {
            var package = downloader.Download(job.Package, job.Feed, job.ForcePackageDownload ? PackageCachePolicy.Reload : PackageCachePolicy.UseCacheOrDownload, state.Log);
            state.Results.Add("DownloadedPackageFilePath", package.FullPath);
            state.Results.Add("DownloadedPackageFileHash", package.Hash);
            state.Results.Add("DownloadedPackageFileSize", package.Size.ToString());
        }
    }
}
