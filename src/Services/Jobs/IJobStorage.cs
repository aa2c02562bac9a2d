/*
 * Keeps job state by ticket Guid: Add stores a job, Find looks it up, Remove drops it.
 */
using System;

namespace Octopus.Tentacle.Services.Jobs
{
    public interface IJobStorage
    {
        JobState Add(IJob job);
        JobState Find(Guid id);
        void Remove(Guid id);
    }
}
