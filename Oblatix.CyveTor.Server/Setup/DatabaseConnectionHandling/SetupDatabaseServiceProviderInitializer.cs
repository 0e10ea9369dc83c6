/*
 * Owns the setup's database service provider and publishes it only after a full start-up has
 * succeeded. InitializeAsync builds a provider from the factory, runs database initialization,
 * configures the document database, refreshes the database settings source and hooks it into
 * GlobalAppSettings; any failure unwinds those steps and disposes the provider. Callers such as
 * DatabaseConnectionHandler hold the public lock across whole check-and-switch sequences and call
 * InitializeAsync and UninitializeAsync inside it, which serialize on the separate private lock.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.AsyncHelpers;
using Oblatix.CyveTor.Shared.DatabaseInitialization;
using Oblatix.CyveTor.Shared.DocumentDb;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Setup.DatabaseConnectionHandling;

public class SetupDatabaseServiceProviderInitializer : ISetupDatabaseServiceProviderInitializer
{
    private readonly DatabaseServiceProviderFactory _databaseServiceProviderFactory;
    private readonly AsyncLock _publicAsyncLock = new();
    private readonly AsyncLock _privateAsyncLock = new();
    /// <summary>
    /// Null until every step of InitializeAsync succeeds, and again after UninitializeAsync;
    /// IsInitialized is derived from it.
    /// </summary>
    private IServiceProvider? _serviceProvider;

    public SetupDatabaseServiceProviderInitializer(DatabaseServiceProviderFactory databaseServiceProviderFactory)
    {
        _databaseServiceProviderFactory = databaseServiceProviderFactory;
    }

    /// <summary>
    /// Throws rather than returning null while uninitialized, so GetRequiredService on this
    /// provider surfaces that message.
    /// </summary>
    public object? GetService(Type serviceType)
        => (_serviceProvider ?? throw new InvalidOperationException("Database service provider not initialized")).GetService(serviceType);

    public Task<IDisposable> LockAsync(CancellationToken cancellationToken = default)
        => _publicAsyncLock.LockAsync(cancellationToken);

    public bool IsInitialized => _serviceProvider != null;

    public async Task InitializeAsync(CancellationToken cancellationToken)
    {
        using ((await _privateAsyncLock.LockAsync(cancellationToken).ConfigureAwait(false)))
        {
            // The check runs under the private lock, so two concurrent calls cannot both pass it.
            if (IsInitialized) throw new InvalidOperationException("Already initialized");
            var databaseServiceProvider = _databaseServiceProviderFactory.Create();

            try
            {
                var databaseInitializationService = databaseServiceProvider.GetRequiredService<DatabaseInitializationService>();
                var initialized = false;
                try
                {
                    await databaseInitializationService.InitializeAsync(cancellationToken: cancellationToken).ConfigureAwait(false);
                    databaseServiceProvider.GetRequiredService<DocumentDatabaseConfigurator>().EnsureConfigured();
                    var databaseSettingsSource = databaseServiceProvider.GetRequiredService<DatabaseSettingsSource>();
                    await databaseSettingsSource.RefreshAsync(cancellationToken).ConfigureAwait(false);
                    databaseServiceProvider.GetRequiredService<GlobalAppSettings>().SetSourceUpdater(databaseSettingsSource);
                    // Assigned only after every step has succeeded, so a failure leaves
                    // IsInitialized false.
                    _serviceProvider = databaseServiceProvider;
                    initialized = true;
                    return;
                }
                finally
                {
                    // Undoes database initialization after any failure once the service was
                    // resolved, cancellation included.
                    if (!initialized) await databaseInitializationService.UninitializeAsync(cancellationToken).ConfigureAwait(false);
                }
            }
            catch
            {
                // Also reached when resolving the initialization service fails; the provider is
                // disposed and the exception rethrown.
                databaseServiceProvider.Dispose();
                throw;
            }
        }
    }

    public async Task UninitializeAsync(CancellationToken cancellationToken)
    {
        using ((await _privateAsyncLock.LockAsync(cancellationToken).ConfigureAwait(false)))
        {
            // A no-op when nothing is initialized, so callers may call it unconditionally.
            if (!IsInitialized) return;
            var databaseInitializationService = this.GetRequiredService<DatabaseInitializationService>();
            await databaseInitializationService.UninitializeAsync(cancellationToken).ConfigureAwait(false);
            // The provider is disposed with its services and connections, then dropped.
            (_serviceProvider as IDisposable)?.Dispose();
            // Clearing the field lets a later InitializeAsync pass its already-initialized check.
            _serviceProvider = null;
        }
    }
}
