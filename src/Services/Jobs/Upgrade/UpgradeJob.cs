/*
 * Job carrying only a ticket. Its executor is keyed by this type, so the type alone selects the
 * upgrade behaviour.
 */
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Services.Jobs.Upgrade
{
    public class UpgradeJob : IJob
    {
        private readonly JobTicket ticket;
        
        public UpgradeJob(JobTicket ticket)
        {
            this.ticket = ticket;
        }

        public JobTicket Ticket
        {
            get { return ticket; }
        }
    }
}
