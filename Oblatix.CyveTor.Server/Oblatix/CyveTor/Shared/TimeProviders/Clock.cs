namespace Oblatix.CyveTor.Shared.TimeProviders;

/// <summary>
/// The system clock for code that has no TimeProvider injected.
/// </summary>
public static class Clock
{
    public static TimeProvider System { get; } = TimeProvider.System;

    public static DateTime DateTimeUtcNow() => System.GetUtcNow().UtcDateTime;

    public static DateOnly Today() => DateOnly.FromDateTime(System.GetLocalNow().DateTime);

    public static DateTimeOffset Now(this TimeProvider timeProvider) => timeProvider.GetUtcNow();

    public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider) => timeProvider.GetUtcNow().UtcDateTime;
}
