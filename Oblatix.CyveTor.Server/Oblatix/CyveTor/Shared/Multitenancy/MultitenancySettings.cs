/*
 * Reads multitenancy from a fresh settings snapshot on every access.
 */
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Shared.Multitenancy;

public class MultitenancySettings(GlobalAppSettings appSettings) : IMultitenancySettings
{
    public bool Enabled => appSettings.GetSnapshot().MultitenancyEnabled();
}
