namespace Oblatix.CyveTor.Shared.Timelines.Locking;

/// <summary>
/// A timeline held under its update lock; disposing releases the lock.
/// </summary>
public sealed class UpdateableTimelineLock(IDisposable timelineLock, Timeline timeline) : IDisposable
{
    public Timeline Timeline { get; } = timeline;

    public void Dispose() => timelineLock.Dispose();
}
