namespace Oblatix.CyveTor.Server.Hosting;

/// <summary>
/// The startup services' state as the runner last published it.
/// </summary>
public class StartupServicesStateAccessor
{
    public StartupServicesState State { get; set; } = StartupServicesState.Starting;
}
