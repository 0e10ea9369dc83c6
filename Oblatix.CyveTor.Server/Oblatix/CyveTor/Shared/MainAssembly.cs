using System.Reflection;

namespace Oblatix.CyveTor.Shared;

public static class MainAssembly
{
    /// <summary>
    /// The server's own assembly (CyraRel), also when a test host is the entry assembly.
    /// </summary>
    public static Assembly Current { get; } = typeof(MainAssembly).Assembly;
}
