namespace Octopus.Shared.Activities
{
    /// <summary>
    /// The log of one activity, such as a job, that can be read back while it is written.
    /// </summary>
    public interface IActivityLog
    {
        void Debug(object message);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void Error(object message);
        string GetLog();
        IActivityLog OverwritePrevious();
    }
}
