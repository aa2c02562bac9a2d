using System.ServiceModel;

namespace Octopus.Shared.Contracts
{
    public static class Bindings
    {
        /// <summary>
        /// Message security with X.509 certificates on both sides, without negotiation or
        /// security sessions, and quotas large enough for package chunks.
        /// </summary>
        public static WSHttpBinding CreateDefault()
        {
            var binding = new WSHttpBinding(SecurityMode.Message);
            binding.Security.Message.ClientCredentialType = MessageCredentialType.Certificate;
            binding.Security.Message.NegotiateServiceCredential = false;
            binding.Security.Message.EstablishSecurityContext = false;
            binding.MaxReceivedMessageSize = 16 * 1024 * 1024;
            binding.ReaderQuotas.MaxArrayLength = 16 * 1024 * 1024;
            binding.ReaderQuotas.MaxStringContentLength = 16 * 1024 * 1024;
            return binding;
        }
    }
}
