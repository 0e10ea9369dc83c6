/*
 * Registers SettingsTimeProvider as the single TimeProvider, so anything resolving TimeProvider
 * from the container gets it.
 */
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Shared.TimeProviders;

public static class TimeProviderConfigurationExtensions
{
    public static IServiceCollection AddSettingsTimeProvider(this IServiceCollection services)
        => services.AddSingleton<TimeProvider, SettingsTimeProvider>();
}
