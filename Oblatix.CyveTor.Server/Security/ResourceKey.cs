namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// What a role is held on: the whole server, or one resource of a type.
/// </summary>
public sealed record ResourceKey(string Type, string Id)
{
    public const string TeamType = "Team";

    public static readonly ResourceKey Server = new("Server", "");
}
