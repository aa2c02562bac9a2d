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
            using (var zip = ZipFile.OpenRead(packageFile))
            {
                foreach (var entry in zip.Entries)
                {
                    if (entry.Name.Length == 0) continue;
                    var target = Path.Combine(directory, entry.FullName);
                    Directory.CreateDirectory(Path.GetDirectoryName(target));
                    entry.ExtractToFile(target, true);
                }
            }
        }
    }
}
