/*
 * Adds sampling to Application Insights telemetry from bound settings, once the app's services
 * exist. Settings with no percentage, or one outside 0 to 100, leave the chain untouched.
 * Otherwise an optional processor that exempts chosen categories and trace severities is placed
 * ahead of the standard sampler in the default sink's chain, the chain is built and the settings
 * are logged.
 */
using System.Linq;
using Oblatix.CyveTor.Shared;
using Microsoft.ApplicationInsights.AspNetCore.Extensions;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Newtonsoft.Json;

namespace Oblatix.CyveTor.Server.AppInsights;

public static class AppInsightsConfigurationExtensions
{
    public static IApplicationBuilder ConfigureAppInsights(this IApplicationBuilder app)
    {
        var settings = app.ApplicationServices.GetService<IOptions<AppInsightsSamplingSettings>>()!.Value;

        if (settings.Percentage == null || settings.Percentage < 0 || settings.Percentage > 100) {
            return app;
        }

        var builder = app.ApplicationServices.GetService<TelemetryConfiguration>()!.DefaultTelemetrySink.TelemetryProcessorChainBuilder;

        if (settings.ExcludedCategories != null || settings.ExcludedMinSeverityLevel != null) {
            builder.Use(next => new ExtendedSamplingTelemetryProcessor(next, settings.ExcludedCategories, settings.ExcludedMinSeverityLevel));
        }

        // For example, ExcludedTypes ["Request", "Exception"] becomes "Request,Exception", the
        // comma-separated form UseSampling takes.
        string? excludedTypesArr = settings.ExcludedTypes == null ? null : string.Join(",", settings.ExcludedTypes);
        builder.UseSampling(settings.Percentage!.Value, excludedTypesArr);
        // Nothing added to the chain above takes effect until it is built.
        builder.Build();

        var logger = app.ApplicationServices.GetService<ILoggerFactory>()!.CreateLogger(typeof(AppInsightsConfigurationExtensions).FullName!);
        logger.LogInformation($"Sampling enabled: {settings.ToJson()}");

        return app;
    }
}
