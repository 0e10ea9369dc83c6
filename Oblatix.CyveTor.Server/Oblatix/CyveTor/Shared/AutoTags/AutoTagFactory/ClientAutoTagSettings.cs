namespace Oblatix.CyveTor.Shared.AutoTags.AutoTagFactory;

/// <summary>
/// The settings an auto-tag timeline is computed with.
/// </summary>
public sealed class ClientAutoTagSettings(AutoTagSettings autoTagSettings, AutoTagPrivateSettings privateSettings, AutoTagServiceOptions options)
{
    public AutoTagSettings AutoTagSettings { get; } = autoTagSettings;

    public AutoTagServiceOptions Options { get; } = options;

    /// <summary>
    /// The keys, of those given, of the timelines the rules read, and of the tag timeline when its
    /// time is left out.
    /// </summary>
    public IEnumerable<string> GetDependentTimelineKeys(IReadOnlySet<string> timelineKeys, string? tagTimelineKey, Func<AutoTagRuleTimeline, string[]> getMatchingTimelineKeys)
        => AutoTagSettings.AutoTags.SelectMany(a => a.Rules).Select(a => a.Timeline).Distinct().SelectMany(getMatchingTimelineKeys)
            .Concat(Options.IncludeTaggedTime || tagTimelineKey == null ? [] : [tagTimelineKey])
            .Distinct().Where(timelineKeys.Contains);
}
