namespace Oblatix.CyveTor.Server.Plugins.Scheduler;

/// <summary>
/// A plug-in's timed work (a sync, a refresh), scheduled once the server has started and stopped
/// when it stops.
/// </summary>
public interface IPluginScheduler
{
    void Schedule();

    Task Stop();
}
