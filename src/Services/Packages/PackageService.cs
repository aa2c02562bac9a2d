using System.IO;
using System.ServiceModel;
using Octopus.Shared.Configuration;
using Octopus.Shared.Contracts;
using Octopus.Shared.Packages;
using Octopus.Shared.Util;

namespace Octopus.Tentacle.Services.Packages
{
    /// <summary>
    /// Receives one package in chunks. The fields hold upload state, so one instance serves every
    /// call, and uploads are made one after another.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.Single)]
    public class PackageService : IPackageService
    {
        private readonly IPackageStore store;
        private PackageMetadata packageMetadata;
        private Stream stream;
        private long expectedSize;
        private int bytesReceived;

        public PackageService(IPackageStore store)
        {
            this.store = store;
        }

        public PackageExistance BeginUpload(PackageMetadata metadata)
        {
            packageMetadata = metadata;
            expectedSize = packageMetadata.Size;
            CloseFileStream();
            bytesReceived = 0;

            if (!store.DoesPackageExist(metadata))
                return PackageExistance.MissingOrInvalid;

            return PackageExistance.AlreadyExists;
        }

        public void UploadChunk(byte[] data)
        {
            if (stream == null)
                stream = store.CreateFileForPackage(packageMetadata);

            stream.Write(data, 0, data.Length);
            bytesReceived += data.Length;

            // The file is closed once the received total reaches the size from BeginUpload. For
            // example, 1000 bytes sent as chunks of 400, 400 and 200 closes on the third chunk.
            if (bytesReceived < expectedSize)
                return;

            CloseFileStream();

            // When too many bytes arrive, the file is closed before the exception is thrown, and
            // the next BeginUpload counts from zero again.
            if (bytesReceived > expectedSize)
                throw new InvalidDataException("Error: got more bytes than expected");

            bytesReceived = 0;
        }

        public void FinalizeUpload()
        {
        }

        public void Dispose()
        {
            CloseFileStream();
        }

        private void CloseFileStream()
        {
            if (stream == null)
                return;
            stream.Dispose();
            stream = null;
        }
    }
}
