/*
 * Answers health checks with the machine name, the running account with its local administrator
 * status, and the executing assembly's file version. Each call logs at debug level.
 */
using System;
using System.Reflection;
using System.Security.Principal;
using Octopus.Shared.Configuration;
using Octopus.Shared.Contracts;
using Octopus.Shared.Util;
using log4net;

namespace Octopus.Tentacle.Services.Health
{
    public class HealthService : IHealthService
    {
        private readonly ILog log;

        public HealthService(ILog log)
        {
            this.log = log;
        }

        public HealthResult CheckHealth()
        {
            log.Debug("Health checkup requested");
            
            return new HealthResult()
            {
                MachineName = Environment.MachineName,
                RunningAs = Environment.UserDomainName + "\\" + Environment.UserName + " (Local Administrator: " + GetAdminStatus() + ")",
                Version = Assembly.GetExecutingAssembly().GetFileVersion()
            };
        }

        private string GetAdminStatus()
        {
            // Returns "True" or "False". If the role check throws, the exception is logged as a
            // warning and "Unknown" is reported, so the health check still returns.
            try
            {
                var principal = new WindowsPrincipal(WindowsIdentity.GetCurrent());
                return principal.IsInRole(WindowsBuiltInRole.Administrator).ToString();
            }
            catch (Exception ex)
            {
                log.Warn(ex);
                return "Unknown";
            }
        }
    }
}
