/*
 * Declares the WCF contracts the agent hosts. Each contract carries the path suffix it is served
 * under: health checks, job submission and polling, and package upload in chunks. DeployPackage,
 * RunScript and Upgrade return a ticket, and the caller passes that ticket back to CheckStatus and
 * CompleteJob.
 */
using System;
using System.ServiceModel;

namespace Octopus.Shared.Contracts
{
    /// <summary>
    /// Names the path under the agent's base address at which a contract is hosted.
    /// </summary>
    [AttributeUsage(AttributeTargets.Interface)]
    public class SuffixAttribute : Attribute
    {
        public SuffixAttribute(string suffix)
        {
            Suffix = suffix;
        }

        public string Suffix { get; private set; }
    }

    [ServiceContract, Suffix("health")]
    public interface IHealthService
    {
        [OperationContract]
        HealthResult CheckHealth();
    }

    [ServiceContract, Suffix("jobs")]
    public interface IJobService
    {
        [OperationContract]
        JobTicket DeployPackage(DeploymentRequest request);

        [OperationContract]
        JobTicket RunScript(ScriptRequest request);

        [OperationContract]
        JobTicket Upgrade();

        [OperationContract]
        JobStatus CheckStatus(JobTicket ticket);

        [OperationContract]
        void CompleteJob(JobTicket ticket);
    }

    /// <summary>
    /// Because the contract extends IDisposable, a client proxy typed by it can be used in a using
    /// block.
    /// </summary>
    [ServiceContract, Suffix("packages")]
    public interface IPackageService : IDisposable
    {
        [OperationContract]
        PackageExistance BeginUpload(PackageMetadata metadata);

        [OperationContract]
        void UploadChunk(byte[] data);

        [OperationContract]
        void FinalizeUpload();
    }
}
