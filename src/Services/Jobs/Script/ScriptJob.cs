/*
 * Immutable job carrying a script's text, its ticket and its variables. ScriptJobExecutor is
 * registered under this type to run it. ToString prefixes the whole script with "Run script: ".
 */
using System.Collections.Generic;
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Services.Jobs.Script
{
    public class ScriptJob : IJob
    {
        private readonly JobTicket ticket;
        private readonly string script;
        private readonly IList<Variable> variables;

        public ScriptJob(JobTicket ticket, string script, IList<Variable> variables)
        {
            this.ticket = ticket;
            this.script = script;
            this.variables = variables;
        }

        public JobTicket Ticket
        {
            get { return ticket; }
        }

        public IList<Variable> Variables
        {
            get { return variables; }
        }

        public string Script
        {
            get { return script; }
        }

        public override string ToString()
        {
            return "Run script: " + this.Script;
        }
    }
}
