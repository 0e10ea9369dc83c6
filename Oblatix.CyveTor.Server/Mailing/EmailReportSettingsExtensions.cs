/*
 * Removes from the global settings the e-mail report states addressed to one personal recipient,
 * and logs when it did so.
 */
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Mailing;

public static class EmailReportSettingsExtensions
{
    /// <summary>
    /// Drops the sending state of the personal e-mail reports of a removed user.
    /// </summary>
    public static void CollectUserEmailReportGarbage(this IGlobalAppSettingsUpdater updater, int userId, ILogger logger, TimeProvider timeProvider)
    {
        var states = updater.Get<JArray>("emailReporting.stateReports");
        var garbage = states?.Where(a => a.Value<int?>("PersonalReportRecipientId") == userId).ToArray() ?? [];
        // A missing setting or no matching states leaves the settings untouched.
        if (garbage.Length == 0) return;
        // The array is written back whole, minus the matched entries.
        updater.Update("emailReporting.stateReports", new JArray(states!.Except(garbage)));
        logger.LogInformation("E-mail report states of user {UserId} removed at {Time}.", userId, timeProvider.GetUtcNow());
    }
}
