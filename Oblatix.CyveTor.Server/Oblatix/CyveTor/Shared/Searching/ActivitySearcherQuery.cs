/*
 * Search input: the timelines to search, a window in whole seconds and an optional text filter.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Shared.Searching;

public sealed record ActivitySearcherQuery(string[] TimelineKeys, DateTimeSeconds From, DateTimeSeconds To, string? Filter);
