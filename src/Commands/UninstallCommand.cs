/*
 * Uninstalls the Windows service with the given or default name, passing only the resolved name to
 * the installer.
 */
using System;
using Octopus.Shared.Startup;

namespace Octopus.Tentacle.Commands
{
    public class UninstallCommand : ICommand
    {
        readonly string defaultName;
        readonly IServiceInstaller installer;
        string serviceName;

        public UninstallCommand(string defaultName, IServiceInstaller installer)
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
            // A null or blank option falls back to defaultName, and other values lose surrounding
            // whitespace, so " svc " uninstalls "svc".
            serviceName = (string.IsNullOrWhiteSpace(serviceName)) ? defaultName : serviceName.Trim();

            installer.Uninstall(serviceName);
        }
    }
}
