/*
 * Helpers that resolve an assembly's file path from its code base, read the file version from that
 * path, and join the messages of an exception and all its inner exceptions.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Reflection;

namespace Octopus.Shared.Util
{
    public static class Extensions
    {
        public static string GetFileVersion(this Assembly assembly)
        {
            return FileVersionInfo.GetVersionInfo(assembly.FullLocalPath()).FileVersion;
        }

        public static string FullLocalPath(this Assembly assembly)
        {
            // CodeBase is a file URI, and Uri.LocalPath turns it into a local path with escapes
            // such as %20 decoded to a space.
            return Path.GetFullPath(new Uri(assembly.CodeBase).LocalPath);
        }

        /// <summary>
        /// The message of the exception and of each inner exception, one per line.
        /// </summary>
        public static string GetErrorSummary(this Exception exception)
        {
            var summary = exception.Message;
            // For example, an outer message Failed with an inner message Not found gives Failed,
            // then Not found on the next line.
            for (var inner = exception.InnerException; inner != null; inner = inner.InnerException)
                summary += Environment.NewLine + inner.Message;
            return summary;
        }
    }
}
