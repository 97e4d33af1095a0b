using System;
using System.Diagnostics;

namespace RaldaDex.Log
{
    /// <summary>
    /// Writes the library's diagnostic lines through System.Diagnostics.Trace. The message is
    /// written as it is, never used as a format string, so braces in it are safe.
    /// </summary>
    public static class DiagnosticsLogService
    {
        public static void WriteInfo(string message, string value)
        {
            Trace.TraceInformation("{0} {1}", message, value);
        }

        public static void WriteInfo(string message, string value, Type source)
        {
            Trace.TraceInformation("{0}: {1} {2}", source, message, value);
        }

        public static void WriteWarning(string message, string value)
        {
            Trace.TraceWarning("{0} {1}", message, value);
        }

        public static void WriteException(string message, Exception exception, Type source)
        {
            Trace.TraceError("{0}: {1} {2}", source, message, exception);
        }
    }
}
