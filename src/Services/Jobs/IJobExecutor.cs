namespace Octopus.Tentacle.Services.Jobs
{
    /// <summary>
    /// Runs one job type, recording progress and outcome on its state.
    /// </summary>
    public interface IJobExecutor<in TJob> : IJobExecutor
        where TJob : IJob
    {
        void Execute(TJob job, JobState state);
    }

    /// <summary>
    /// The key under which executors are registered, by the job type they run.
    /// </summary>
    public interface IJobExecutor
    {
    }
}
