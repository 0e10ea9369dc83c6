namespace Oblatix.CyveTor.Shared.Helpers;

public static class TypeExtensions
{
    /// <summary>
    /// The closed forms of an open generic interface that the type implements.
    /// </summary>
    public static IEnumerable<Type> EnumerateInterfaceTypes(this Type type, Type openGenericInterface)
        => type.GetInterfaces().Where(i => i.IsGenericType && i.GetGenericTypeDefinition() == openGenericInterface);
}
