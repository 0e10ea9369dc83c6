using System.Reflection;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// Finds a request type by its simple type name, ignoring case, among the loaded assemblies that
/// know the request interface, so that a plug-in's requests are found once it is loaded.
/// </summary>
public class RequestTypeCache
{
    private readonly object _syncRoot = new();
    private IReadOnlyDictionary<string, Type> _types = new Dictionary<string, Type>();
    private int _assemblyCount;

    public Type? GetType(string requestName)
    {
        lock (_syncRoot)
        {
            var assemblies = AppDomain.CurrentDomain.GetAssemblies();
            if (assemblies.Length != _assemblyCount)
            {
                _types = assemblies.Where(IsRequestAssembly)
                    .SelectMany(a => a.GetTypes())
                    .Where(t => t is { IsClass: true, IsAbstract: false } && t.EnumerateInterfaceTypes(typeof(IRequest<>)).Any())
                    .GroupBy(t => t.Name, StringComparer.OrdinalIgnoreCase)
                    .ToDictionary(g => g.Key, g => g.First(), StringComparer.OrdinalIgnoreCase);
                _assemblyCount = assemblies.Length;
            }

            return _types.GetValueOrDefault(requestName);
        }
    }

    private static bool IsRequestAssembly(Assembly assembly)
    {
        var requestAssembly = typeof(IRequest<>).Assembly;
        return assembly == requestAssembly || assembly.GetReferencedAssemblies().Any(a => a.FullName == requestAssembly.FullName);
    }
}
