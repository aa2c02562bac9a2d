/*
 * Runs a script job by building a variable dictionary, optionally printing and evaluating it,
 * writing the script to a temporary .ps1 file, and running that file through the script runner.
 * Each line of script output goes to the job log at Info level, through a handler attached only
 * for the run. A non-zero exit code throws ActivityFailedException, which JobQueue turns into an
 * Errored state.
 */
using System.IO;
using System.Linq;
using Octopus.Shared.Activities;
using Octopus.Shared.Contracts;
using Octopus.Shared.Integration.Scripting;
using Octopus.Shared.Util;

namespace Octopus.Tentacle.Services.Jobs.Script
{
    public class ScriptJobExecutor : IJobExecutor<ScriptJob>
    {
        private readonly IScriptRunner scriptRunner;
        private readonly IOctopusFileSystem fileSystem;

        public ScriptJobExecutor(
            IScriptRunner scriptRunner,
            IOctopusFileSystem fileSystem)
        {
            this.scriptRunner = scriptRunner;
            this.fileSystem = fileSystem;
        }

        public void Execute(ScriptJob job, JobState state)
        {
            var variables = new VariableDictionary(job.Variables);

            // Flags default to false, so nothing is printed unless the variable is set.
            if (variables.GetFlag(SpecialVariables.PrintVariables, false))
            {
                PrintVariables("The following variables are available:", variables, state.Log);
            }

            // Token replacement runs unless it is explicitly switched off. Evaluated values are
            // printed only when evaluation actually ran.
            if(!variables.GetFlag(SpecialVariables.NoVariableTokenReplacement, false))
            { 
                var evaluator = new VariableEvaluator();
                evaluator.Evaluate(variables);

                if (variables.GetFlag(SpecialVariables.PrintEvaluatedVariables, false))
                {
                    state.Log.Debug("Variables have been evaluated.");
                    PrintVariables("The following evaluated variables are available:", variables, state.Log);
                }
            }

            var tempFile = WriteScriptToFile(job);
            var output = RunScript(state.Log, tempFile, variables);

            state.Log.Info("==============================================");
            state.Log.Info("PowerShell exit code: " + output.ExitCode);
            state.Log.Info("==============================================");

            // Only exit code 0 counts as success; for example, exit code 1 fails the job after the
            // code has been logged.
            if (output.ExitCode != 0)
                throw new ActivityFailedException("PowerShell script returned a non-zero exit code: " + output.ExitCode);
            fileSystem.DeleteFile(tempFile, DeletionOptions.TryThreeTimesIgnoreFailure);
        }

        private static void PrintVariables(string message, VariableDictionary variables, IActivityLog log)
        {
            log.Debug(message);

            foreach (var v in variables.AsList().OrderBy(v => v.Name))
            {
                // Names that SpecialVariables treats as secret are skipped, so their values never
                // reach the log. The rest are printed sorted by name, each as " - [Name] =
                // 'value'".
                if (SpecialVariables.IsSecret(v.Name)) continue;
                log.DebugFormat(" - [{0}] = '{1}'", v.Name, v.Value);
            }
        }

        private string WriteScriptToFile(ScriptJob job)
        {
            string tempFile;
            // Both the writer and the file are disposed before the path is returned, so the whole
            // script is written out before the runner opens it.
            using (var bootstrapFile = fileSystem.CreateTemporaryFile(".ps1", out tempFile))
            using (var writer = new StreamWriter(bootstrapFile))
            {
                writer.Write(job.Script);
            }

            return tempFile;
        }

        private ScriptExecutionResult RunScript(IActivityLog log, string tempFile, VariableDictionary variables)
        {
            var loggingClosure = new LoggingClosure(log);
            var args = new ScriptArguments();
            args.ScriptFilePath = tempFile;
            args.Variables = variables.AsDictionary();
            // The script runs with the temporary file's own directory as its working directory.
            args.WorkingDirectory = Path.GetDirectoryName(tempFile);
            // Subscribing here and unsubscribing after Execute means only this run's output
            // reaches this job's log.
            args.OutputStream.Written += loggingClosure.Written;
            var output = scriptRunner.Execute(args);
            args.OutputStream.Written -= loggingClosure.Written;
            return output;
        }

        /// <summary>
        /// Holds the log so that the same Written delegate can be added and later removed.
        /// </summary>
        private class LoggingClosure
        {
            private readonly IActivityLog log;

            public LoggingClosure(IActivityLog log)
            {
                this.log = log;
            }

            public void Written(string message)
            {
                log.Info(message);
            }
        }
    }
}
