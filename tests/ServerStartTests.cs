using System.Net;
using System.Net.Sockets;
using Newtonsoft.Json.Linq;
using Oblatix.CyveTor.Server.Hosting;

namespace CyveTor.Server.Tests;

public sealed class ServerStartTests : RunningServerTests
{
    // J1: the main host starts on the configured database (SQLite), runs its startup services and reports their state over HTTP.
    [Fact]
    public async Task ServerStartingStateIsServedOnceTheStartupServicesRan()
    {
        string? state = null;
        for (var i = 0; i < 50 && state != "Started"; i++, await Task.Delay(100))
            state = (string?)JObject.Parse(await Client.GetStringAsync("/serverStarting/getState"))["state"];

        Assert.Equal("Started", state);
        await App.StopAsync();
        Assert.Equal(StartupServicesState.Stopped, Get<StartupServicesStateAccessor>().State);
    }

    internal static int FreePort()
    {
        using var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        return ((IPEndPoint)listener.LocalEndpoint).Port;
    }
}
