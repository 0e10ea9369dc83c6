namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

/// <summary>
/// Runs work outside a request in a lifetime scope of its own, disposed when the work ends.
/// </summary>
public interface IScopedTaskRunner
{
    /// <summary>Runs synchronously: the action has finished when this returns.</summary>
    void Execute<T>(Action<T> action) where T : notnull;

    Task ExecuteAsync<T>(Func<T, Task> action, CancellationToken cancellationToken = default) where T : notnull;

    Task ExecuteAsync<T1, T2>(Func<T1, T2, Task> action, CancellationToken cancellationToken = default) where T1 : notnull where T2 : notnull;
}
