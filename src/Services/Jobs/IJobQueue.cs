/*
 * Accepts job states, as returned by storage, for running; Start starts the queue.
 */
namespace Octopus.Tentacle.Services.Jobs
{
    public interface IJobQueue
    {
        void Start();
        void Enqueue(JobState job);
    }
}
