/*
 * Runs the default-settings migration as a startup step and waits for it to finish before
 * reporting success. A failing migration throws out of StartAsync rather than returning a result.
 * Stopping does no work and completes at once.
 */
using Oblatix.CyveTor.Server.Settings.Migrations;
using Oblatix.CyveTor.Shared.StartupServices;
using System.Threading;
using System.Threading.Tasks;

namespace Oblatix.CyveTor.Server.ClientSettings
{
    public class MigrateDefaultSettingsStartupService : IStartupService
    {
        private readonly DefaultSettingsMigrationService _migrationService;

        public MigrateDefaultSettingsStartupService(DefaultSettingsMigrationService migrationService)
        {
            _migrationService = migrationService;
        }

        public async Task<StartupServiceStartResult> StartAsync(CancellationToken cancellationToken)
        {
            // ConfigureAwait(false) lets the continuation run without the captured context.
            await _migrationService.MigrateAsync(cancellationToken).ConfigureAwait(false);
            return StartupServiceStartResult.Success;
        }

        public Task StopAsync(CancellationToken cancellationToken)
        {
            return Task.FromResult(StartupServiceStartResult.Stopped);
        }
    }
}
