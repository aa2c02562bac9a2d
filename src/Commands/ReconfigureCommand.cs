/*
 * Asks the installer to reconfigure an existing Windows service, using the same name rules and
 * description as installation. The name comes from the serviceName option, whose callback writes
 * it into a field before Execute reads it.
 */
using System;
using Octopus.Shared.Startup;

namespace Octopus.Tentacle.Commands
{
    public class ReconfigureCommand : ICommand
    {
        readonly string defaultName;
        readonly IServiceInstaller installer;
        string serviceName;

        public ReconfigureCommand(string defaultName, IServiceInstaller installer)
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
            // A null or whitespace-only option yields defaultName, and any other value is trimmed
            // before use.
            serviceName = (string.IsNullOrWhiteSpace(serviceName)) ? defaultName : serviceName.Trim();
            
            var serviceOptions = new ServiceOptions(serviceName, typeof(ReconfigureCommand).Assembly)
            {
                Description = "An agent for executing deployment jobs on this server.",

            };

            installer.Reconfigure(serviceOptions);
        }
    }
}
