namespace Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory;

/// <summary>
/// Without <paramref name="IncludeTaggedTime"/>, tags set by hand win: auto tags leave out the time
/// of the owner's tag timeline.
/// </summary>
public sealed record AutoTagServiceOptions(bool IncludeTaggedTime);
