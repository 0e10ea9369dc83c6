namespace Oblatix.CyveTor.Shared.Mediator;

/// <summary>
/// The response of a request that answers nothing.
/// </summary>
public sealed class Unit
{
    public static readonly Unit Value = new();

    private Unit()
    {
    }
}
