/*
 * Data contracts exchanged with the agent's WCF services: the health reply, the job ticket and job
 * status, deployment and script requests with name/value variables, package identity, and the
 * result of the check made before an upload. Only members marked DataMember are serialised.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Octopus.Shared.Contracts
{
    [DataContract]
    public class HealthResult
    {
        [DataMember] public string MachineName { get; set; }
        [DataMember] public string RunningAs { get; set; }
        [DataMember] public string Version { get; set; }
    }

    [DataContract]
    public class JobTicket
    {
        public JobTicket(Guid reference)
        {
            Reference = reference;
        }

        /// <summary>
        /// The private setter stops callers from changing a ticket. The DataContractSerializer
        /// still fills it when a ticket is received.
        /// </summary>
        [DataMember] public Guid Reference { get; private set; }
    }

    public enum JobQueueState
    {
        Waiting,
        Running,
        Complete,
        Errored
    }

    [DataContract]
    public class JobStatus
    {
        [DataMember] public JobQueueState State { get; set; }
        [DataMember] public string ErrorMessage { get; set; }
        [DataMember] public string Log { get; set; }
    }

    [DataContract]
    public class Variable
    {
        public Variable(string name, string value)
        {
            Name = name;
            Value = value;
        }

        /// <summary>
        /// The serializer sets these through their setters and does not call the constructor when a
        /// message is received.
        /// </summary>
        [DataMember] public string Name { get; set; }
        [DataMember] public string Value { get; set; }
    }

    [DataContract]
    public class DeploymentRequest
    {
        [DataMember] public PackageMetadata Package { get; set; }
        /// <summary>
        /// May be null, because VariableDictionary treats a null list as empty.
        /// </summary>
        [DataMember] public IList<Variable> Variables { get; set; }
    }

    [DataContract]
    public class ScriptRequest
    {
        [DataMember] public string Script { get; set; }
        [DataMember] public IList<Variable> Variables { get; set; }
    }

    /// <summary>
    /// Identifies a package; Hash is the SHA1 of the package file as hexadecimal text.
    /// </summary>
    [DataContract]
    public class PackageMetadata
    {
        [DataMember] public string PackageId { get; set; }
        [DataMember] public string Version { get; set; }
        [DataMember] public long Size { get; set; }
        [DataMember] public string Hash { get; set; }
    }

    public enum PackageExistance
    {
        MissingOrInvalid,
        AlreadyExists
    }
}
