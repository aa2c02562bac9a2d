/*
 * A custom WCF X509CertificateValidator that passes a certificate only when its thumbprint is in
 * the trusted set, ignoring letter case. Any other certificate, or none, is logged as a warning
 * and rejected with SecurityTokenValidationException. The direction only labels the message.
 */
using System.Collections.Generic;
using System.IdentityModel.Selectors;
using System.IdentityModel.Tokens;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using log4net;

namespace Octopus.Shared.Security
{
    public enum CertificateValidationDirection
    {
        ClientShouldValidateServer,
        ServerShouldValidateClient
    }

    /// <summary>
    /// Accepts only the certificates whose thumbprints are trusted.
    /// </summary>
    public class CertificateValidator : X509CertificateValidator
    {
        readonly HashSet<string> trustedThumbprints;
        readonly CertificateValidationDirection direction;
        readonly ILog log;

        public CertificateValidator(IEnumerable<string> trustedThumbprints, CertificateValidationDirection direction, ILog log)
        {
            // Upper-casing once here means each check only needs to upper-case the certificate
            // presented.
            this.trustedThumbprints = new HashSet<string>(trustedThumbprints.Select(t => t.ToUpperInvariant()));
            this.direction = direction;
            this.log = log;
        }

        public override void Validate(X509Certificate2 certificate)
        {
            // A null certificate fails this test and is rejected.
            if (certificate != null && trustedThumbprints.Contains(certificate.Thumbprint.ToUpperInvariant()))
                return;

            var message = "The certificate " + (certificate == null ? "(none)" : certificate.Subject + " (" + certificate.Thumbprint + ")") + " is not trusted (" + direction + ").";
            log.Warn(message);
            throw new SecurityTokenValidationException(message);
        }
    }
}
