using System;

namespace Octopus.Shared.Activities
{
    /// <summary>
    /// An activity failed in a way its message fully explains.
    /// </summary>
    public class ActivityFailedException : Exception
    {
        public ActivityFailedException(string message) : base(message)
        {
        }
    }
}
