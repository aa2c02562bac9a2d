/*
 * Wraps disk access behind IOctopusFileSystem: making a directory, opening a new uniquely named
 * file in the temp folder for writing, and deleting a file with retries. DeletionOptions tells
 * DeleteFile how many tries to make and whether the last failure throws. Its setters are private,
 * so its values come only from presets declared in the class.
 */
using System;
using System.IO;
using System.Threading;

namespace Octopus.Shared.Util
{
    public interface IOctopusFileSystem
    {
        void EnsureDirectoryExists(string path);
        Stream CreateTemporaryFile(string extension, out string path);
        void DeleteFile(string path, DeletionOptions options);
    }

    public class DeletionOptions
    {
        public static readonly DeletionOptions TryThreeTimesIgnoreFailure = new DeletionOptions {RetryAttempts = 3, ThrowOnFailure = false};

        public int RetryAttempts { get; private set; }
        public bool ThrowOnFailure { get; private set; }
    }

    public class OctopusPhysicalFileSystem : IOctopusFileSystem
    {
        public void EnsureDirectoryExists(string path)
        {
            Directory.CreateDirectory(path);
        }

        public Stream CreateTemporaryFile(string extension, out string path)
        {
            path = Path.Combine(Path.GetTempPath(), Guid.NewGuid() + extension);
            // CreateNew throws IOException rather than overwrite if a file of that GUID name
            // already exists.
            return new FileStream(path, FileMode.CreateNew, FileAccess.Write);
        }

        public void DeleteFile(string path, DeletionOptions options)
        {
            for (var attempt = 1; ; attempt++)
            {
                try
                {
                    // A file that is already gone counts as deleted.
                    if (File.Exists(path))
                        File.Delete(path);
                    return;
                }
                catch (IOException)
                {
                    // Only IOException is retried. With 3 attempts the sequence is: fail, sleep
                    // 100 ms, fail, sleep 200 ms, fail, then throw or return as ThrowOnFailure
                    // says.
                    if (attempt < options.RetryAttempts) Thread.Sleep(attempt * 100);
                    else if (options.ThrowOnFailure) throw;
                    else return;
                }
            }
        }
    }
}
