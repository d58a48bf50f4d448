// Stand-in for the host's common libraries (Maps.Logging, Maps.Common.Utils) and for the cryo bridge's
// interfaces (Plugin.Cryo.AutoTemBridge.Interfaces), with the members the plug-in uses; written for this project.
using System;
using System.Diagnostics;
using System.Globalization;
using System.Threading;

namespace Maps.Logging
{
    public enum LogSeverity
    {
        Debug
    }

    public static class Log
    {
        /// <summary>
        /// Writes the line to the trace listeners.
        /// </summary>
        public static void Write(string message, LogSeverity severity, string user, string source)
        {
            Trace.WriteLine($"{DateTime.Now:O} {severity} {source} ({user}): {message}");
        }
    }
}

namespace Maps.Common.Utils
{
    /// <summary>
    /// Sets the current thread's culture while it lives; Dispose restores the previous one.
    /// </summary>
    public sealed class CultureBlock : IDisposable
    {
        readonly CultureInfo previousCulture;

        CultureBlock(CultureInfo culture)
        {
            previousCulture = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = culture;
        }

        public static CultureBlock UseInvariantCulture() => new CultureBlock(CultureInfo.InvariantCulture);

        public void Dispose()
        {
            Thread.CurrentThread.CurrentCulture = previousCulture;
        }
    }
}

namespace Plugin.Cryo.AutoTemBridge.Interfaces
{
    public enum ELamellaStatus
    {
        None
    }
}
