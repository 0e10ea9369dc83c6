/*
 * Immutable profile pairing client settings content with its user IDs, enabled flag and optional
 * diagnostics settings.
 */
using System.Collections.Generic;

namespace Oblatix.CyveTor.Server.ClientSettings
{
    public record ClientSettingsProfile(
        string Id,
        string Name,
        IReadOnlyList<int> UserIds,
        string Content,
        bool Enabled,
        string DiagnosticsSettings = null);
}
