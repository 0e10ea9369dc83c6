using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// What a connection provider builds its cards from: the settings of the current user's scope and
/// the texts of the display language.
/// </summary>
public record ConnectionContext(IGlobalAppSettingsSnapshot AppSettingsSnapshot, IReadOnlyDictionary<string, string> Translation);
