namespace Oblatix.CyveTor.Shared.TimeProviders;

public static class TimeProviderExtensions
{
    public static DateTime GetUtcDateTimeNow(this TimeProvider timeProvider) => timeProvider.GetUtcNow().UtcDateTime;
}
