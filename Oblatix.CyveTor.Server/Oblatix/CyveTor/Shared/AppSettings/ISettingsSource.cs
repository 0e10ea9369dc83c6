namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Where the settings layers are stored: the settings file until the database is initialised,
/// then the database.
/// </summary>
public interface ISettingsSource
{
    DynamicSettings Get(SettingsScope scope);

    Task SaveAsync(SettingsScope scope, DynamicSettings settings, CancellationToken cancellationToken);
}
