namespace Oblatix.CyveTor.Shared.StartupServices;

public enum StartupServiceStartResult
{
    /// <summary>Its start work is done; it is stopped with the others.</summary>
    Success,
    /// <summary>It keeps running in the background until stopped.</summary>
    Started,
    /// <summary>It is not running and needs no stop.</summary>
    Stopped,
}
