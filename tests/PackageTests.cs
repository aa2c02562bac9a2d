/*
 * Tests package upload through Server.Upload. A new package must be stored byte for byte, a second
 * upload of the same file must be recognised, a known id and version with the wrong hash must
 * count as missing, and a rejected chunk must not block the next upload. CreatePackage is also
 * used by JobTests.
 */
using System;
using System.IO;
using System.ServiceModel;
using Octopus.Server;
using Octopus.Shared.Contracts;
using Xunit;

namespace Agent.Tests
{
    [Collection("agent")]
    public class PackageTests
    {
        readonly AgentFixture agent;

        public PackageTests(AgentFixture agent)
        {
            this.agent = agent;
        }

        // A package file of random bytes, named as the server names it: Id.Version.nupkg.
        public static string CreatePackage(int size, out string id)
        {
            // Format "N" gives 32 hex digits with no dots. Upload's pattern therefore takes the
            // whole id as the package id and 1.0.0 as the version.
            id = "Pkg" + Guid.NewGuid().ToString("N");
            var path = Path.Combine(Path.GetTempPath(), id + ".1.0.0.nupkg");
            var bytes = new byte[size];
            new Random().NextBytes(bytes);
            File.WriteAllBytes(path, bytes);
            return path;
        }

        [Fact]
        public void PackageSentInChunksLandsAndIsThenKnown()
        {
            string id;
            // 200000 bytes go as four chunks: three of 65536 and a last one of 3392 (200000 −
            // 196608).
            var file = CreatePackage(200000, out id);
            var packages = Server.Connect<IPackageService>(agent.Url);

            Assert.Equal(PackageExistance.MissingOrInvalid, Server.Upload(packages, file));
            Assert.Equal(File.ReadAllBytes(file), File.ReadAllBytes(Path.Combine(agent.Configuration.PackagesDirectory, Path.GetFileName(file))));
            Assert.Equal(PackageExistance.AlreadyExists, Server.Upload(packages, file));
            // Same id, version and size but hash "0000". The agent must answer MissingOrInvalid,
            // so a stored package is only treated as present when its hash matches too.
            Assert.Equal(PackageExistance.MissingOrInvalid, packages.BeginUpload(new PackageMetadata {PackageId = id, Version = "1.0.0", Size = 200000, Hash = "0000"}));
        }

        [Fact]
        public void UploadAfterOneWithTooManyBytesSucceeds()
        {
            string id;
            var packages = Server.Connect<IPackageService>(agent.Url);
            packages.BeginUpload(new PackageMetadata {PackageId = "TooMany", Version = "1.0.0", Size = 10, Hash = "0000"});

            // The chunk holds 20 bytes against a declared size of 10 and must be refused with a
            // fault.
            Assert.ThrowsAny<FaultException>(() => packages.UploadChunk(new byte[20]));

            var file = CreatePackage(1000, out id);
            // The same channel is used after the fault, so it must stay usable and the agent must
            // accept a new upload. The second upload proves the first one finished.
            Server.Upload(packages, file);
            Assert.Equal(PackageExistance.AlreadyExists, Server.Upload(packages, file));
        }
    }
}
