using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.ServiceModel.Description;
using System.Security.Cryptography.X509Certificates;
using Autofac;
using Autofac.Integration.Wcf;
using log4net;
using Octopus.Shared.Configuration;
using Octopus.Shared.Contracts;
using Octopus.Shared.Security;
using Octopus.Tentacle.Services.Health;
using Octopus.Tentacle.Services.Jobs;
using Octopus.Tentacle.Services.Packages;

namespace Octopus.Tentacle.Services
{
    public class ServiceHostStarter : IServiceHostStarter
    {
        readonly ILifetimeScope lifetimeScope;
        readonly ILog log;
        readonly ITentacleConfiguration tentacleConfiguration;
        readonly List<ServiceHost> hosts = new List<ServiceHost>();

        public ServiceHostStarter(ILifetimeScope lifetimeScope, ILog log, ITentacleConfiguration tentacleConfiguration)
        {
            this.lifetimeScope = lifetimeScope;
            this.log = log;
            this.tentacleConfiguration = tentacleConfiguration;
        }

        public void Start()
        {
            var hostNameOrIP = tentacleConfiguration.ServicesHostName;
            var portNumber = tentacleConfiguration.ServicesPortNumber;
            var address = new Uri("http://" + hostNameOrIP + ":" + portNumber + "/");

            LaunchServiceHost<HealthService, IHealthService>(address);
            LaunchServiceHost<JobService, IJobService>(address);
            LaunchServiceHost<PackageService, IPackageService>(address);
        }

        public void Stop()
        {
            foreach (var host in hosts)
            {
                host.Close();
            }
        }

        void LaunchServiceHost<TImpl, TContract>(Uri address)
        {
            // Single() throws unless the contract carries exactly one SuffixAttribute, so every
            // hosted contract needs one.
            var suffix = typeof(TContract).GetCustomAttributes(true).OfType<SuffixAttribute>().Single();

            address = new Uri(address, suffix.Suffix + "/");
            var host = new ServiceHost(typeof(TImpl), address);
            host.AddServiceEndpoint(typeof(TContract), Bindings.CreateDefault(), string.Empty);
            
            // Service instances are resolved from the Autofac scope rather than created by WCF, so
            // TImpl must be registered for TContract.
            host.AddDependencyInjectionBehavior<TContract>(lifetimeScope);

            host.Description.Behaviors.Add(new ServiceMetadataBehavior
            {
                HttpGetEnabled = true,
                HttpGetUrl = address
            });

            // Find only returns the ServiceBehaviorAttribute that WCF put in the description when
            // the host was built (the service class's own, where it has one); only after the Add
            // call just above does Find return the throttling behavior, and then the audit behavior.
            host.Description.Behaviors.Find<ServiceBehaviorAttribute>().IncludeExceptionDetailInFaults = true;
            host.Description.Behaviors.Add(new ServiceThrottlingBehavior());
            host.Description.Behaviors.Find<ServiceThrottlingBehavior>().MaxConcurrentSessions = 1000;
            host.Description.Behaviors.Find<ServiceThrottlingBehavior>().MaxConcurrentInstances = 1000;
            host.Description.Behaviors.Find<ServiceThrottlingBehavior>().MaxConcurrentCalls = 1000;

            // Failed message authentication and authorization are written to the Application event
            // log, and an audit failure does not fail the call. Mono has no event log and its audit
            // behavior throws when the host opens, so it is left out there.
            if (Type.GetType("Mono.Runtime") == null)
            {
                host.Description.Behaviors.Add(new ServiceSecurityAuditBehavior());
                host.Description.Behaviors.Find<ServiceSecurityAuditBehavior>().AuditLogLocation = AuditLogLocation.Application;
                host.Description.Behaviors.Find<ServiceSecurityAuditBehavior>().MessageAuthenticationAuditLevel = AuditLevel.Failure;
                host.Description.Behaviors.Find<ServiceSecurityAuditBehavior>().ServiceAuthorizationAuditLevel = AuditLevel.Failure;
                host.Description.Behaviors.Find<ServiceSecurityAuditBehavior>().SuppressAuditFailure = true;
            }

            host.Credentials.ServiceCertificate.Certificate = tentacleConfiguration.TentacleCertificate;
            // Client certificates are judged by the custom validator against the trusted
            // thumbprints, with revocation checking off.
            host.Credentials.ClientCertificate.Authentication.CertificateValidationMode = System.ServiceModel.Security.X509CertificateValidationMode.Custom;
            host.Credentials.ClientCertificate.Authentication.CustomCertificateValidator = new CertificateValidator(tentacleConfiguration.TrustedOctopusThumbprints, CertificateValidationDirection.ClientShouldValidateServer, this.log);
            host.Credentials.ClientCertificate.Authentication.RevocationMode = X509RevocationMode.NoCheck;
            // Mono keeps the credentials outside the behaviors, where the channel cannot find them.
            if (host.Description.Behaviors.Find<ServiceCredentials>() == null)
                host.Description.Behaviors.Add(host.Credentials);

            // A host is tracked for Stop only once Open has succeeded.
            host.Open();
            hosts.Add(host);
            log.Info(typeof(TContract).Name + " listening on: " + address);
        }
    }
}
