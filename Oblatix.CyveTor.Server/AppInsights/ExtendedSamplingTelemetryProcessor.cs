/*
 * Sits in the telemetry processor chain and, for items that support sampling, sets their sampling
 * percentage to 100. It does so when the item is a trace at or above the configured severity, or
 * carries a category name that starts with a configured prefix. Every item, changed or not, is
 * then handed to the next processor.
 */
using System;
using System.Linq;
using Microsoft.ApplicationInsights.Channel;
using Microsoft.ApplicationInsights.DataContracts;
using Microsoft.ApplicationInsights.Extensibility;
using Oblatix.CyveTor.Shared.Helpers;

namespace Oblatix.CyveTor.Server.AppInsights;

// Overriding the Application Insights sampling
public class ExtendedSamplingTelemetryProcessor : ITelemetryProcessor
{
    private readonly ITelemetryProcessor _next;
    private readonly string[]? _excludedCategories;
    private readonly SeverityLevel? _excludedMinSeverityLevel;

    public ExtendedSamplingTelemetryProcessor(ITelemetryProcessor next, string[]? excludedCategories, SeverityLevel? excludedMinSeverityLevel)
    {
        _next = next ?? throw new ArgumentNullException(nameof(next));
        _excludedCategories = excludedCategories;
        _excludedMinSeverityLevel = excludedMinSeverityLevel;
    }

    public void Process(ITelemetry telemetry)
    {
        if (telemetry is ISupportSampling item) {
            if (IsExcludedSeverityLevel(telemetry) || IsExcludedCategory(telemetry)) {
                item.SamplingPercentage = 100;
            }
        }

        _next.Process(telemetry);
    }

    private bool IsExcludedSeverityLevel(ITelemetry telemetry)
    {
        // Only trace telemetry has a severity here; with a minimum of Warning, Warning, Error and
        // Critical traces match but Information does not.
        if (_excludedMinSeverityLevel != null && telemetry is TraceTelemetry trace && trace.SeverityLevel >= _excludedMinSeverityLevel) {
            return true;
        }

        return false;
    }

    private bool IsExcludedCategory(ITelemetry telemetry)
    {
        // An item with no CategoryName property, or a blank one, never matches, however many
        // categories are set.
        if (_excludedCategories?.Any() == true
            && telemetry is ISupportProperties item
            && item.Properties.TryGetValue("CategoryName", out var categoryName)
            && !string.IsNullOrWhiteSpace(categoryName)) {
            // Categories match by prefix, ignoring case, so "Oblatix" also keeps
            // "Oblatix.CyveTor.Server".
            if (_excludedCategories.Any(c => categoryName.StartsWith(c, StringComparison.OrdinalIgnoreCase))) {
                return true;
            }
        }

        return false;
    }
}
