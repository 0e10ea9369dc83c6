using System.Reactive.Concurrency;

namespace Oblatix.CyveTor.Shared;

/// <summary>
/// The Rx schedulers the server observes on.
/// </summary>
public static class Schedulers
{
    public static IScheduler TaskPool => TaskPoolScheduler.Default;
}
