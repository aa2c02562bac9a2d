/*
 * Installs this program as a Windows service through the injected installer, under the name given
 * by the serviceName option or else the default name. The option callback stores the parsed value
 * in a field, so options must be parsed before Execute runs. Each read of Options builds a fresh
 * OptionSet bound to that same field.
 */
using System;
using System.Security.Principal;
using Octopus.Shared.Startup;

namespace Octopus.Tentacle.Commands
{
    public class InstallCommand : ICommand
    {
        readonly string defaultName;
        readonly IServiceInstaller installer;
        string serviceName;
        
        public InstallCommand(string defaultName, IServiceInstaller installer)
        {
            this.defaultName = defaultName;
            this.installer = installer;
        }

        public OptionSet Options
        {
            get
            {
                var options = new OptionSet
                {
                    { "serviceName=", "The Windows Service name", v => serviceName = v },
                };

                return options;
            }
        }

        public void Execute()
        {
            // A missing, empty or whitespace-only name falls back to defaultName. Any other value
            // has its surrounding spaces trimmed, so " Tentacle2 " becomes "Tentacle2".
            serviceName = (string.IsNullOrWhiteSpace(serviceName)) ? defaultName : serviceName.Trim();
            
            var serviceOptions = new ServiceOptions(serviceName, typeof(InstallCommand).Assembly)
            {
                Description = "An agent for executing deployment jobs on this server.",

            };

            installer.Install(serviceOptions);
        }
    }
}
