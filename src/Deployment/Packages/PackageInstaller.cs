using System.IO;
using System.IO.Compression;

namespace Octopus.Tentacle.Deployment.Packages
{
    public interface IPackageInstaller
    {
        void Install(string packageFile, string directory);
    }

    /// <summary>
    /// Extracts a package (a zip file) into a folder, replacing files that are already there.
    /// </summary>
    public class PackageInstaller : IPackageInstaller
    {
        public void Install(string packageFile, string directory)
        {
            var root = Path.GetFullPath(directory) + Path.DirectorySeparatorChar;
            using (var zip = ZipFile.OpenRead(packageFile))
            {
                foreach (var entry in zip.Entries)
                {
                    var target = Path.GetFullPath(Path.Combine(root, entry.FullName.Replace('\\', '/')));
                    if (!target.StartsWith(root) || entry.FullName.EndsWith("/")) continue;
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
