using log4net.Core;

namespace Octopus.Shared.Activities
{
    /// <summary>
    /// Writes every level through one Write method; GetLog and OverwritePrevious do nothing
    /// unless a log that keeps its text overrides them.
    /// </summary>
    public abstract class AbstractActivityLog : IActivityLog
    {
        public abstract void Write(Level level, object message);

        public void Debug(object message)
        {
            Write(Level.Debug, message);
        }

        public void DebugFormat(string format, params object[] args)
        {
            Write(Level.Debug, string.Format(format, args));
        }

        public void Info(object message)
        {
            Write(Level.Info, message);
        }

        public void Error(object message)
        {
            Write(Level.Error, message);
        }

        public virtual string GetLog()
        {
            return string.Empty;
        }

        public virtual IActivityLog OverwritePrevious()
        {
            return this;
        }
    }
}
