namespace Oblatix.CyveTor.Shared.DocumentDb;

/// <summary>
/// Which documents of a collection are read.
/// </summary>
public sealed record DocumentQuery
{
    public static readonly DocumentQuery All = new();
}
