/*
 * Restarts the Windows service with the given or default name. Only that name is passed to the
 * installer, so no service options are built.
 */
using System;
using Octopus.Shared.Startup;

namespace Octopus.Tentacle.Commands
{
    public class RestartCommand : ICommand
    {
        readonly string defaultName;
        readonly IServiceInstaller installer;
        string serviceName;

        public RestartCommand(string defaultName, IServiceInstaller installer)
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
            // Uses the same fallback as the other service commands: null or whitespace means
            // defaultName, and anything else is trimmed.
            serviceName = (string.IsNullOrWhiteSpace(serviceName)) ? defaultName : serviceName.Trim();

            installer.Restart(serviceName);
        }
    }
}
