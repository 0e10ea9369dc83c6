using System.Net;
using System.Net.Sockets;
using Microsoft.Extensions.DependencyInjection;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Hosting;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Startup;

namespace CyveTor.Server.Tests;

public class ServerStartTests
{
    // J1: the main host starts on the configured database (SQLite), runs its startup services and reports their state over HTTP.
    [Fact]
    public async Task ServerStartingStateIsServedOnceTheStartupServicesRan()
    {
        var folder = Directory.CreateTempSubdirectory().FullName;
        var settingsFile = Path.Combine(folder, "CyraRelSettings.json");
        File.WriteAllText(settingsFile, DynamicSettings.Empty.Update("dataDir", folder).Update("database.provider", "SQLite").Serialize());
        var appSettings = new GlobalAppSettings(new SettingsFileUpdater(settingsFile, true));
        var port = FreePort();
        await using var app = ServerHost.Build(ServerStartupArguments.Parse(["--port", port.ToString()]), appSettings, new FileLoggerWriter(folder));
        await app.StartAsync();

        using var client = new HttpClient { BaseAddress = new Uri($"http://localhost:{port}") };
        string? state = null;
        for (var i = 0; i < 50 && state != "Started"; i++, await Task.Delay(100))
            state = (string?)JObject.Parse(await client.GetStringAsync("/serverStarting/getState"))["state"];

        Assert.Equal("Started", state);
        await app.StopAsync();
        Assert.Equal(StartupServicesState.Stopped, app.Services.GetRequiredService<StartupServicesStateAccessor>().State);
    }

    internal static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
