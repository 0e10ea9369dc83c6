using System.Diagnostics;
using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Shared.Profiling;

/// <summary>
/// Timed tasks as activities of the "CyveTor" source, seen by any listener (Application Insights,
/// dotnet-trace); without a listener nothing is recorded.
/// </summary>
public static class Profiler
{
    private static readonly ActivitySource Source = new("CyveTor");

    public static IDisposable Task([CallerMemberName] string name = "") => (IDisposable?)Source.StartActivity(name) ?? NoActivity.Instance;

    private sealed class NoActivity : IDisposable
    {
        public static readonly NoActivity Instance = new();

        public void Dispose()
        {
        }
    }
}
