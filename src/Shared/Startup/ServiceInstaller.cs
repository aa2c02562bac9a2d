/*
 * Manages Windows services by running sc with arguments built here. Any non-zero exit becomes an
 * InvalidOperationException that carries sc's combined output. Install and Reconfigure set the
 * executable path and automatic start, then the description. Uninstall and Restart first try to
 * stop the service and ignore a failure there. GetExecutable reads the binary path back from sc's
 * query output.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Octopus.Shared.Util;

namespace Octopus.Shared.Startup
{
    public interface IServiceInstaller
    {
        void Install(ServiceOptions options);
        void Reconfigure(ServiceOptions options);
        void Uninstall(string serviceName);
        void Restart(string serviceName);
        string GetExecutable(string serviceName);
    }

    /// <summary>
    /// Manages Windows services through the service control tool, sc, found on the PATH.
    /// </summary>
    public class ServiceInstaller : IServiceInstaller
    {
        public void Install(ServiceOptions options)
        {
            // sc takes each option name with its equals sign as one argument and the value as the
            // next, as in binPath= followed by the path.
            Sc("create", options.ServiceName, "binPath=", QuotedPath(options), "start=", "auto");
            Sc("description", options.ServiceName, options.Description);
        }

        public void Reconfigure(ServiceOptions options)
        {
            Sc("config", options.ServiceName, "binPath=", QuotedPath(options), "start=", "auto");
            Sc("description", options.ServiceName, options.Description);
        }

        public void Uninstall(string serviceName)
        {
            TryStop(serviceName);
            Sc("delete", serviceName);
        }

        public void Restart(string serviceName)
        {
            TryStop(serviceName);
            Sc("start", serviceName);
        }

        public string GetExecutable(string serviceName)
        {
            // Takes the text after the first colon on the BINARY_PATH_NAME line. For example,
            // BINARY_PATH_NAME : "C:\T\Tentacle.exe" gives C:\T\Tentacle.exe. First throws if no
            // line matches.
            var line = Sc("qc", serviceName).Split('\n').First(l => l.Trim().StartsWith("BINARY_PATH_NAME"));
            return line.Substring(line.IndexOf(':') + 1).Trim().Trim('"');
        }

        // The path is quoted within the argument, so that sc records it with its quotes.
        static string QuotedPath(ServiceOptions options)
        {
            // For C:\T\Tentacle.exe this yields the argument "\"C:\T\Tentacle.exe\"". Because it
            // starts with a quote, Sc passes it on without wrapping it again.
            return "\"\\\"" + options.Assembly.FullLocalPath() + "\\\"\"";
        }

        // A service that is not running, or not there, cannot be stopped; that is no error here.
        static void TryStop(string serviceName)
        {
            try
            {
                Sc("stop", serviceName);
            }
            catch (InvalidOperationException)
            {
            }
        }

        static string Sc(params string[] args)
        {
            var startInfo = new ProcessStartInfo(Path.DirectorySeparatorChar == '\\' ? "sc.exe" : "sc")
            {
                Arguments = string.Join(" ", args.Select(a => a.Contains(" ") && !a.StartsWith("\"") ? "\"" + a + "\"" : a)),
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            using (var process = Process.Start(startInfo))
            {
                // Standard error is read in the background while standard output is read to its
                // end, so neither pipe can fill and stall sc. Error text is appended after the
                // output.
                var error = process.StandardError.ReadToEndAsync();
                var output = process.StandardOutput.ReadToEnd() + error.Result;
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException("sc " + args[0] + " failed with exit code " + process.ExitCode + ": " + output.Trim());
                return output;
            }
        }
    }
}
