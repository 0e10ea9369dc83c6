namespace Oblatix.CyveTor.Shared.AutoTags;

/// <summary>
/// The user's own part of the auto-tag settings, kept apart from the rule sets; the server reads
/// nothing of it.
/// </summary>
public sealed record AutoTagPrivateSettings
{
    public static readonly AutoTagPrivateSettings Default = new();
}
