/*
 * Tests the layered settings, a global settings object over an executable-folder file and a
 * data-folder file, together with their scoped updaters, and then the startup argument parser.
 */
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Startup;

namespace CyveTor.Server.Tests;

public class AppSettingsTests
{
    [Fact]
    public async Task UpdatesGoToTheLastFileAndSkipValuesTheLayersBelowAlreadyGive()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var exeFile = new SettingsFileUpdater(Path.Combine(folder, "exe.json"), false);
        using (var updater = await exeFile.GetUpdaterAsync())
        {
            updater.Update("web.host.portNumber", 8080);
            updater.Update("web.host.protocol", "http");
            await updater.CommitAsync();
        }
        var dataFile = new SettingsFileUpdater(Path.Combine(folder, "Data", "CyraRelSettings.json"), true);
        var appSettings = new GlobalAppSettings(exeFile, dataFile);
        var committed = new List<int?>();
        using var subscription = appSettings.Subscribe(snapshot => committed.Add(snapshot.Get<int?>("web.host.portNumber")));

        using (var updater = await appSettings.GetUpdaterAsync())
        {
            updater.Update("web.host.portNumber", 9090);
            updater.Update("web.host.protocol", "http");
            // Removing a key that no layer holds, and setting protocol to the http the exe file
            // already has, both leave nothing in the data file, as the root-key assertion below
            // shows.
            updater.Update("database.provider", null, UpdateOptions.RemoveIfNull);
            updater.Update("screenshots.blur", true);
            Assert.Equal(9090, updater.Get<int>("web.host.portNumber"));
            // The updater sees its pending values, while the snapshot keeps the old port until the
            // commit.
            Assert.Equal(8080, appSettings.GetSnapshot().Get<int>("web.host.portNumber"));
            await updater.CommitAsync();
        }

        Assert.Equal(9090, appSettings.GetSnapshot().Get<int>("web.host.portNumber"));
        Assert.Equal("8080", exeFile.GetSnapshot().Get<string>("web.host.portNumber"));
        Assert.Equal(["web", "screenshots"], dataFile.GetSnapshot().GetDynamicSettings().GetRootKeys());
        Assert.False(dataFile.GetSnapshot().GetDynamicSettings().Contains("web.host.protocol"));
        // The subscriber ran once, on the commit, and saw the new port.
        Assert.Equal([9090], committed);

        using (var updater = await dataFile.GetUpdaterAsync())
        {
            // With UpdateIfEqualToDefault the value is written into this file even though it
            // equals the one below, as the last assertion confirms.
            updater.Update("web.host.protocol", "http", UpdateOptions.UpdateIfEqualToDefault);
            updater.Delete("screenshots");
            await updater.CommitAsync();
        }
        Assert.Equal(["web"], new GlobalAppSettings(exeFile, dataFile).GetSnapshot().GetDynamicSettings().GetRootKeys());
        Assert.Equal("http", dataFile.GetSnapshot().Get<string>("web.host.protocol"));
    }

    [Fact]
    public async Task UserSettingsWithoutADatabaseAreEmptyAndRefuseToBeSaved()
    {
        var file = new SettingsFileUpdater(Path.Combine(Directory.CreateTempSubdirectory().FullName, "s.json"), false);
        var appSettings = new GlobalAppSettings(file);
        using (var updater = await appSettings.GetUpdaterForGlobalScopeAsync())
        {
            updater.Update("general.timeZoneId", "UTC");
            await updater.CommitAsync();
        }

        using var userUpdater = await appSettings.GetUpdaterAsync(SettingsScopes.User(7));
        Assert.Equal("UTC", userUpdater.Get<string>("general.timeZoneId"));
        Assert.Empty(userUpdater.GetAllRootKeys());
        userUpdater.Update("general.timeZoneId", "Europe/Tallinn");
        await Assert.ThrowsAsync<InvalidOperationException>(() => userUpdater.CommitAsync());
        // The failed commit leaves the user scope reading the global value.
        Assert.Equal("UTC", appSettings.GetSnapshot(SettingsScopes.User(7)).Get<string>("general.timeZoneId"));
    }

    [Fact]
    public void CommandLineVerbFlagsAndPortAreTakenAndTheRestPassedOn()
    {
        // --publicUrl is a flag that takes no value, so --urls is read as the next argument. The
        // later setup stays in the passed-on rest, as the assertions show.
        var arguments = ServerStartupArguments.Parse(["setup", "--port", "9000", "--publicUrl", "--urls", "x", "setup"]);

        Assert.True(arguments.Setup);
        Assert.Equal("9000", arguments.Port);
        Assert.True(arguments.PublicUrl);
        Assert.False(arguments.MsiUpgrade);
        Assert.Equal(["--urls", "x", "setup"], arguments.CommandLineArguments);
    }
}
