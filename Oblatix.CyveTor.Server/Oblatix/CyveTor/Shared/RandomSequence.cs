namespace Oblatix.CyveTor.Shared;

/// <summary>
/// A random value that changes with every save of a document, so a writer can tell whether the
/// document changed since it was read.
/// </summary>
public sealed record RandomSequence(string Value)
{
    public static RandomSequence New() => new(Guid.NewGuid().ToString("N"));

    public override string ToString() => Value;
}
