/*
 * Runs a script file in a child PowerShell process and returns its exit code. The caller fills
 * ScriptArguments and subscribes to its OutputStream before calling Execute. Each line the process
 * writes to standard output or standard error is raised through Written, and lines with no
 * subscriber are dropped. Execute blocks until the process exits.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;

namespace Octopus.Shared.Integration.Scripting
{
    public interface IScriptRunner
    {
        ScriptExecutionResult Execute(ScriptArguments arguments);
    }

    public class ScriptArguments
    {
        public ScriptArguments()
        {
            OutputStream = new ScriptOutputStream();
        }

        public string ScriptFilePath { get; set; }
        public IDictionary<string, string> Variables { get; set; }
        public string WorkingDirectory { get; set; }
        public ScriptOutputStream OutputStream { get; private set; }
    }

    public class ScriptOutputStream
    {
        public event Action<string> Written;

        public void Write(string line)
        {
            // Copying the delegate first means a handler removed after the null check cannot cause
            // a null call.
            var written = Written;
            if (written != null) written(line);
        }
    }

    public class ScriptExecutionResult
    {
        public ScriptExecutionResult(int exitCode)
        {
            ExitCode = exitCode;
        }

        public int ExitCode { get; private set; }
    }

    /// <summary>
    /// Runs a script file with PowerShell (powershell.exe on Windows, pwsh elsewhere). Each
    /// variable reaches the script as an environment variable of the same name.
    /// </summary>
    public class PowerShellScriptRunner : IScriptRunner
    {
        public ScriptExecutionResult Execute(ScriptArguments arguments)
        {
            // A backslash separator means Windows, where powershell.exe is used; elsewhere pwsh is
            // used.
            var startInfo = new ProcessStartInfo(Path.DirectorySeparatorChar == '\\' ? "powershell.exe" : "pwsh")
            {
                Arguments = "-NoLogo -NoProfile -NonInteractive -ExecutionPolicy Unrestricted -File \"" + arguments.ScriptFilePath + "\"",
                WorkingDirectory = arguments.WorkingDirectory,
                UseShellExecute = false,
                RedirectStandardOutput = true,
                RedirectStandardError = true
            };
            // Plain text output: colour escapes are not valid in the job log sent back over WCF.
            startInfo.EnvironmentVariables["NO_COLOR"] = "1";
            // Variables are applied after NO_COLOR, so a variable of that name replaces it. Null
            // Variables adds none.
            foreach (var variable in arguments.Variables ?? new Dictionary<string, string>())
                startInfo.EnvironmentVariables[variable.Key] = variable.Value;

            using (var process = new Process {StartInfo = startInfo})
            {
                DataReceivedEventHandler written = (sender, e) =>
                {
                    // Null Data marks the end of a stream, so it is not forwarded.
                    if (e.Data != null) arguments.OutputStream.Write(e.Data);
                };
                process.OutputDataReceived += written;
                process.ErrorDataReceived += written;
                process.Start();
                // Both streams are drained asynchronously from the start, so a full pipe buffer
                // cannot stall the child while WaitForExit waits.
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // WaitForExit without a timeout also waits for the redirected output to finish, so
                // every line is delivered before ExitCode is read.
                process.WaitForExit();
                return new ScriptExecutionResult(process.ExitCode);
            }
        }
    }
}
