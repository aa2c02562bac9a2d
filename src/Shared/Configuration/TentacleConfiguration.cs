/*
 * Reads the agent's settings from appSettings on every property access, with nothing cached. Each
 * access parses its value again, and the certificate is loaded anew from its file each time. Path
 * settings are combined with the program's base folder and normalised.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace Octopus.Shared.Configuration
{
    public interface ITentacleConfiguration
    {
        string ServicesHostName { get; }
        int ServicesPortNumber { get; }
        X509Certificate2 TentacleCertificate { get; }
        IEnumerable<string> TrustedOctopusThumbprints { get; }
        string LogsDirectory { get; }
        string PackagesDirectory { get; }
        string ApplicationsDirectory { get; }
    }

    /// <summary>
    /// Reads the agent's settings from the appSettings of the program's configuration file.
    /// Relative paths are taken from the program's folder.
    /// </summary>
    public class TentacleConfiguration : ITentacleConfiguration
    {
        public string ServicesHostName
        {
            get { return Setting("Tentacle.Services.HostName"); }
        }

        public int ServicesPortNumber
        {
            // Throws if the setting is missing or not a whole number.
            get { return int.Parse(Setting("Tentacle.Services.PortNumber")); }
        }

        public X509Certificate2 TentacleCertificate
        {
            // Opens the certificate file with an empty password and marks its private key
            // exportable.
            get { return new X509Certificate2(FullPath("Tentacle.Certificate"), string.Empty, X509KeyStorageFlags.Exportable); }
        }

        public IEnumerable<string> TrustedOctopusThumbprints
        {
            // For example, "AB12, cd34 " gives AB12 and cd34. Letter case is kept here, and
            // CertificateValidator upper-cases the values. A missing setting makes Split throw.
            get { return Setting("Tentacle.Security.TrustedOctopusThumbprints").Split(',').Select(t => t.Trim()).ToList(); }
        }

        public string LogsDirectory
        {
            get { return FullPath("Tentacle.Logs"); }
        }

        public string PackagesDirectory
        {
            get { return FullPath("Tentacle.Packages"); }
        }

        public string ApplicationsDirectory
        {
            get { return FullPath("Tentacle.Applications"); }
        }

        static string Setting(string name)
        {
            return ConfigurationManager.AppSettings[name];
        }

        static string FullPath(string name)
        {
            // Path.Combine returns the second part whenever it is rooted. For example, base
            // C:\Tentacle\ with ..\Packages gives C:\Packages, while D:\Pkgs stays D:\Pkgs.
            return Path.GetFullPath(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Setting(name)));
        }
    }
}
