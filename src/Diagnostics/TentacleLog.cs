/*
 * Writes a job's activity log to a single file, one timestamped line per message, and can read the
 * whole file back. Write and OverwritePrevious share a lock and the most recent line. This lets
 * OverwritePrevious cut that line off the end of the file, so the next Write replaces it.
 */
using System;
using System.IO;
using Octopus.Shared.Activities;
using log4net.Core;

namespace Octopus.Tentacle.Diagnostics
{
    public class TentacleLog : AbstractActivityLog, IDisposable
    {
        private readonly object sync = new object();
        private readonly string filePath;
        private readonly Stream stream;
        private readonly TextWriter writer;
        private string mostRecentLine;
        private bool disposed;

        public TentacleLog(string filePath)
        {
            this.filePath = filePath;
            // Append mode creates the file if it is missing and keeps any earlier content.
            // FileShare.Read lets GetLog open the file while this handle stays open.
            stream = new FileStream(filePath, FileMode.Append, FileAccess.Write, FileShare.Read);
            writer = new StreamWriter(stream);
        }

        public override void Write(Level level, object message)
        {
            // Level names are padded to six characters so that messages line up; for example,
            // "INFO" becomes "INFO  ". Timestamps are in UTC.
            var line = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss") + " " + level.DisplayName.PadRight(6, ' ') + " " + message;

            lock (sync)
            {
                mostRecentLine = line;
                writer.WriteLine(mostRecentLine);
                // Flushing every line keeps the file current for GetLog. It also leaves the stream
                // position at the end of the last line, which OverwritePrevious counts back from.
                writer.Flush();
            }
        }
        
        public override IActivityLog OverwritePrevious()
        {
            lock (sync)
            {
                // This moves back over the bytes of the last line and its line ending, and cuts
                // them off so that a shorter next line leaves nothing behind. It assumes that the
                // writer has already flushed.
                stream.Position -= writer.Encoding.GetByteCount(mostRecentLine + writer.NewLine);
                stream.SetLength(stream.Position);
            }
            return this;
        }

        public override string GetLog()
        {
            // ReadWrite sharing is needed here because the writer's handle still holds write
            // access to the file.
            using (var fileStream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var reader = new StreamReader(fileStream))
            {
                return reader.ReadToEnd();
            }
        }

        public void Dispose()
        {
            lock (sync)
            {
                // A second Dispose call does nothing, since the flag is checked under the same
                // lock.
                if (disposed) return;
                disposed = true;

                writer.Dispose();
                stream.Dispose();
            }
        }
    }
}
