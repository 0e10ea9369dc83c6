namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// Changes a copy of one settings layer; nothing is stored before <see cref="CommitAsync"/>.
/// Reads see the pending changes. Holds the settings lock until disposed.
/// </summary>
public interface IGlobalAppSettingsUpdater : IGlobalAppSettingsSnapshot, IDisposable
{
    IGlobalAppSettingsSnapshot Current { get; }

    void Update(string key, object? value, UpdateOptions options = UpdateOptions.None);

    void Delete(string key);

    IEnumerable<string> GetAllRootKeys();

    Task CommitAsync(CancellationToken cancellationToken = default);
}
