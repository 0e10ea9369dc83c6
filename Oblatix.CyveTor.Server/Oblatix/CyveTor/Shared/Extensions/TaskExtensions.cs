namespace Oblatix.CyveTor.Shared.Extensions;

public static class TaskExtensions
{
    /// <summary>
    /// Lets a task run on without waiting for it; its failure is observed and dropped.
    /// </summary>
    public static void Forget(this Task task)
        => task.ContinueWith(t => _ = t.Exception, TaskContinuationOptions.OnlyOnFaulted);
}
