/*
 * Builds the client settings cache entry from an app settings snapshot. A clean entry is returned
 * as is. A dirty entry is kept, ETags included, when its change-detector text is unchanged.
 * Otherwise each enabled profile's content is merged with the global, diagnostics and server
 * settings and stored per listed user or as the default. A default built from global plus server
 * settings fills in when no profile claims everyone else.
 */
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Timelines.DataRetention;
using Oblatix.CyveTor.Shared.Workplaces.Settings;

namespace Oblatix.CyveTor.Server.ClientSettings;

public static class ClientSettingsCacheUpdater
{
    public static ClientSettingsCacheEntry UpdateCache(ClientSettingsCacheEntry existing, GlobalAppSettings appSettings)
    {
        if (existing != null && !existing.IsDirty)
        {
            return existing;
        }

        var snapshot = appSettings.GetSnapshot();

        var clientSettings = snapshot.GetClientSettings();
        var serverSettings = GetServerSettingsForClient(snapshot)?.Serialize();
        // A null blur setting appends nothing to the detector text, so only true or false changes
        // it.
        var globalScreenshotsBlur = snapshot.Get<bool?>("screenshots.blur");
        // This merged text, with the blur setting, is only a change detector; it is compared with
        // the previous entry's value to skip rebuilding.
        var content = CreateMergedCacheContent(clientSettings.ToJson(), serverSettings).Content + globalScreenshotsBlur;

        // The same detector text means the same inputs, so clearing the dirty flag keeps the old
        // ETags and avoids rebuilding.
        if (existing != null && content == existing.SerializedClientSettings)
        {
            existing.IsDirty = false;

            return existing;
        }

        Dictionary<int, ClientSettingsCacheContent> userSpecific = null;
        ClientSettingsCacheContent everyoneElse = null;

        // Set profile contents.
        if (clientSettings.Profiles != null)
        {
            foreach (var profile in clientSettings.Profiles.Where(i => i.Enabled))
            {
                ClientSettingsCacheContent profileSettings;

                // Override profile screenshots blur with global setting if it is enabled.
                if (globalScreenshotsBlur == true)
                {
                    var overriddenProfileBlurSettings = new DynamicSettings(profile.Content)
                        .Update("server.blurScreenshots", globalScreenshotsBlur);

                    profileSettings = CreateMergedCacheContent(clientSettings.Global, 
                        overriddenProfileBlurSettings.Serialize(), 
                        profile.DiagnosticsSettings, serverSettings);
                }
                else
                {
                    profileSettings = CreateMergedCacheContent(clientSettings.Global, profile.Content, 
                        profile.DiagnosticsSettings, serverSettings);
                }

                // A profile without a user list becomes the default; if several enabled profiles
                // lack one, the last wins. A user listed in several profiles keeps the last one.
                if (profile.UserIds == null)
                {
                    everyoneElse = profileSettings;
                }
                else
                {
                    foreach (int userId in profile.UserIds)
                    {
                        userSpecific ??= [];
                        userSpecific[userId] = profileSettings;
                    }
                }
            }
        }
 
        // The default gets a blur-only fragment when global blur is true, mirroring the profile
        // override.
        everyoneElse ??= CreateMergedCacheContent(clientSettings.Global, 
            globalScreenshotsBlur == true ? DynamicSettings.Empty
                .Update("server.blurScreenshots", globalScreenshotsBlur)
                .Serialize() : null,
            serverSettings);

        return new ClientSettingsCacheEntry(userSpecific, everyoneElse, content);
    }
    
    private static ClientSettingsCacheContent CreateMergedCacheContent(params string[] values)
    {
        // Null and blank fragments are dropped after trimming. Example: [global, null, "  ",
        // server] leaves two values, which are merged in order onto Empty and reserialized. A
        // single survivor is used as is, trimmed but not reserialized, and none gives an empty
        // string.
        var nonEmptyValues = values.WhereNotNull().Select(v => v.Trim()).Where(v => !string.IsNullOrEmpty(v)).ToArray();

        var dynamicSettingsContent = nonEmptyValues.Length switch
        {
            0 => string.Empty,
            1 => nonEmptyValues[0],
            _ => nonEmptyValues.Aggregate(DynamicSettings.Empty, (merged, next) => merged.Merge(next)).Serialize()
        };

        return CreateCacheContent(dynamicSettingsContent);
    }
    
    private static ClientSettingsCacheContent CreateCacheContent(string content)
    {
        // The ETag is the base64 hash of the exact content wrapped in double quotes, so identical
        // text always yields an identical ETag.
        return new ClientSettingsCacheContent(content, "\"" + HashHelper.GetHashAsBase64String(content) + "\"");
    }

    private static DynamicSettings GetServerSettingsForClient(IGlobalAppSettingsSnapshot snapshot)
    {
        var settings = DynamicSettings.Empty
            .UpdateOrNull("workplace", snapshot.GetAllWorkplaceSettings());

        var timelineDataRetention = snapshot.GetTimelineDataRetentionSettings();

        // Retention settings are sent only when explicitly enabled; a null or false value leaves
        // them out.
        if (timelineDataRetention.Enabled == true)
        {
            settings = settings.UpdateOrNull("timeline.dataRetention", new
            {
                timelineDataRetention.Enabled,
                timelineDataRetention.RetentionPeriod,
            });
        }

        // Returning null when nothing was added lets callers omit the server fragment from merges.
        return !ReferenceEquals(settings, DynamicSettings.Empty) ? settings : null;
    }
}
