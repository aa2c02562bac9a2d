/*
 * Keeps uploaded package files in the configured packages folder and creates that folder when the
 * store is built. A package's file path comes only from its id and version. DoesPackageExist
 * checks the file at that path against the expected SHA1 hash. CreateFileForPackage opens the path
 * for writing. GetPackage wraps the path in a StoredPackage, whose FullPath is what the deployment
 * extracts from.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using Octopus.Shared.Configuration;
using Octopus.Shared.Contracts;
using Octopus.Shared.Util;

namespace Octopus.Shared.Packages
{
    public interface IPackageStore
    {
        bool DoesPackageExist(PackageMetadata metadata);
        Stream CreateFileForPackage(PackageMetadata metadata);
        StoredPackage GetPackage(PackageMetadata metadata);
    }

    public class StoredPackage
    {
        public StoredPackage(PackageMetadata metadata, string fullPath)
        {
            Metadata = metadata;
            FullPath = fullPath;
        }

        public PackageMetadata Metadata { get; private set; }
        public string FullPath { get; private set; }
    }

    /// <summary>
    /// Keeps each package as the file PackageId.Version.nupkg in the packages folder.
    /// </summary>
    public class PackageStore : IPackageStore
    {
        readonly string packagesDirectory;

        public PackageStore(ITentacleConfiguration configuration, IOctopusFileSystem fileSystem)
        {
            packagesDirectory = configuration.PackagesDirectory;
            fileSystem.EnsureDirectoryExists(packagesDirectory);
        }

        public bool DoesPackageExist(PackageMetadata metadata)
        {
            var path = GetFilePath(metadata);
            // CalculateHash gives upper-case hex, so the comparison ignores case; "ab12…" matches
            // "AB12…". A file whose hash differs counts as not existing.
            return File.Exists(path) && string.Equals(metadata.Hash, CalculateHash(path), StringComparison.OrdinalIgnoreCase);
        }

        public Stream CreateFileForPackage(PackageMetadata metadata)
        {
            // FileMode.Create truncates an existing file, so a new upload replaces it. The caller
            // owns the stream and must dispose it.
            return new FileStream(GetFilePath(metadata), FileMode.Create, FileAccess.Write);
        }

        public StoredPackage GetPackage(PackageMetadata metadata)
        {
            var path = GetFilePath(metadata);
            // Only existence is checked here, not the hash.
            if (!File.Exists(path))
                throw new FileNotFoundException("The package " + metadata.PackageId + " version " + metadata.Version + " has not been uploaded.");
            return new StoredPackage(metadata, path);
        }

        string GetFilePath(PackageMetadata metadata)
        {
            // Path.GetFileName keeps the last path segment, so the file sits directly in the
            // packages folder. For example, id ../x with version 1 gives x.1.nupkg.
            return Path.Combine(packagesDirectory, Path.GetFileName(metadata.PackageId + "." + metadata.Version + ".nupkg"));
        }

        public static string CalculateHash(string path)
        {
            using (var stream = File.OpenRead(path))
            using (var sha1 = SHA1.Create())
                return BitConverter.ToString(sha1.ComputeHash(stream)).Replace("-", "");
        }
    }
}
