using System.Diagnostics;

namespace Oblatix.CyveTor.Shared.Logging;

/// <summary>
/// Log lines from code without a logger of its own, through the trace listeners.
/// </summary>
public static class ApplicationLog
{
    public static void WriteInfo(string message) => Trace.TraceInformation(message);

    public static void WriteError(Exception exception) => Trace.TraceError(exception.ToString());
}
