using System.Diagnostics;
using System.Reactive.Disposables;
using System.Runtime.CompilerServices;

namespace Oblatix.CyveTor.Shared.Profiling;

/// <summary>
/// Timed tasks as activities of the "CyveTor" source, seen by any listener (Application Insights,
/// dotnet-trace); without a listener nothing is recorded.
/// </summary>
public static class Profiler
{
    private static readonly ActivitySource Source = new("CyveTor");

    public static IDisposable Task([CallerMemberName] string name = "") => Source.StartActivity(name) ?? Disposable.Empty;

    /// <summary>
    /// A task that begins a run of its own, such as a timer's (timer runs start without the
    /// caller's context, so it has no parent task).
    /// </summary>
    public static IDisposable NewTask(string name) => Task(name);
}
