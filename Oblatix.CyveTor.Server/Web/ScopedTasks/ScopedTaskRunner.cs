/*
 * Runs an action with services resolved from a fresh child lifetime scope. Scoped and disposable
 * services therefore live only for that one call and are disposed when it ends, even if the action
 * throws.
 */
using Autofac;

namespace Oblatix.CyveTor.Server.Web.ScopedTasks;

public class ScopedTaskRunner(ILifetimeScope lifetimeScope) : IScopedTaskRunner
{
    public void Execute<T>(Action<T> action) where T : notnull
    {
        using var scope = lifetimeScope.BeginLifetimeScope();
        action(scope.Resolve<T>());
    }

    public async Task ExecuteAsync<T>(Func<T, Task> action, CancellationToken cancellationToken = default) where T : notnull
    {
        // A cancelled token throws before any scope is created. The token is not handed to the
        // action, so cancellation is checked only here.
        cancellationToken.ThrowIfCancellationRequested();
        await using var scope = lifetimeScope.BeginLifetimeScope();
        await action(scope.Resolve<T>()).ConfigureAwait(false);
    }

    public async Task ExecuteAsync<T1, T2>(Func<T1, T2, Task> action, CancellationToken cancellationToken = default) where T1 : notnull where T2 : notnull
    {
        cancellationToken.ThrowIfCancellationRequested();
        await using var scope = lifetimeScope.BeginLifetimeScope();
        await action(scope.Resolve<T1>(), scope.Resolve<T2>()).ConfigureAwait(false);
    }
}
