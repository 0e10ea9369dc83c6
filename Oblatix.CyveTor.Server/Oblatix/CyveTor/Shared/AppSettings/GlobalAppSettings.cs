using System.Reactive.Subjects;
using Oblatix.CyveTor.Shared.AsyncHelpers;

namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The program's settings: the settings files (the one beside the executable, then the data
/// folder's), then the layers of the settings source for the requested scopes. Until
/// <see cref="SetSourceUpdater"/> hands over the database, the last settings file is the source.
/// Observers get the global snapshot after each commit.
/// </summary>
public sealed class GlobalAppSettings : IObservable<IGlobalAppSettingsSnapshot>
{
    private readonly IReadOnlyList<SettingsFileUpdater> _files;
    private readonly AsyncLock _lock = new();
    private readonly Subject<IGlobalAppSettingsSnapshot> _changed = new();
    private readonly Subject<SettingsScope> _scopeUpdated = new();
    private ISettingsSource? _source;

    public GlobalAppSettings(params IReadOnlyList<SettingsFileUpdater> files)
    {
        _files = files;
    }

    public IObservable<SettingsScope> ScopeUpdatedObservable => _scopeUpdated;

    public void SetSourceUpdater(ISettingsSource source) => _source = source;

    public IGlobalAppSettingsSnapshot GetSnapshot(SettingsScope[]? scopes = null)
        => new GlobalAppSettingsSnapshot(Merge(GetLayers(scopes ?? SettingsScopes.Current)));

    public IGlobalAppSettingsSnapshot GetSnapshotForGlobalScope() => GetSnapshot(SettingsScopes.Global);

    public Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(CancellationToken cancellationToken = default)
        => GetUpdaterAsync(SettingsScopes.Current, cancellationToken);

    public Task<IGlobalAppSettingsUpdater> GetUpdaterForGlobalScopeAsync(CancellationToken cancellationToken = default)
        => GetUpdaterAsync(SettingsScopes.Global, cancellationToken);

    /// <summary>
    /// The updater changes the last scope's layer; the layers before it are read only.
    /// </summary>
    public async Task<IGlobalAppSettingsUpdater> GetUpdaterAsync(SettingsScope[] scopes, CancellationToken cancellationToken = default)
    {
        var handle = await _lock.LockAsync(cancellationToken).ConfigureAwait(false);
        var layers = GetLayers(scopes);
        var (source, scope) = layers[^1];
        return new GlobalAppSettingsUpdater(Merge(layers.Take(layers.Count - 1)), source.Get(scope), async (layer, ct) =>
        {
            await source.SaveAsync(scope, layer, ct).ConfigureAwait(false);
            _scopeUpdated.OnNext(scope);
            _changed.OnNext(GetSnapshotForGlobalScope());
        }, handle);
    }

    public IDisposable Subscribe(IObserver<IGlobalAppSettingsSnapshot> observer) => _changed.Subscribe(observer);

    private List<(ISettingsSource Source, SettingsScope Scope)> GetLayers(SettingsScope[] scopes)
    {
        var source = _source ?? _files[^1];
        var layers = _files.Select(file => ((ISettingsSource)file, SettingsScope.Global)).ToList();
        // Without a database the global layer is the last file itself; other scopes still get a
        // layer, which is empty and refuses to be saved.
        layers.AddRange(scopes.Where(scope => _source is not null || scope != SettingsScope.Global).Select(scope => (source, scope)));
        return layers;
    }

    private static DynamicSettings Merge(IEnumerable<(ISettingsSource Source, SettingsScope Scope)> layers)
        => layers.Aggregate(DynamicSettings.Empty, (merged, layer) => merged.Merge(layer.Source.Get(layer.Scope)));
}
