/*
 * A job is anything that carries the ticket it is tracked by.
 */
using Octopus.Shared.Contracts;

namespace Octopus.Tentacle.Services.Jobs
{
    public interface IJob
    {
        JobTicket Ticket { get; }
    }
}
