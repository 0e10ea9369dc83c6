using Oblatix.CyveTor.Shared.AppSettings;

namespace Oblatix.CyveTor.Server.Web;

/// <summary>
/// Where the server listens: "web.host.portNumber" (8080 by default) and "web.host.protocol".
/// </summary>
public class WebHostConfiguration(IGlobalAppSettingsSnapshot snapshot)
{
    public int PortNumber { get; } = int.TryParse(snapshot.Get<string>("web.host.portNumber"), out var port) ? port : 8080;

    public string Protocol { get; } = snapshot.Get<string>("web.host.protocol") ?? "http";

    public string Url => $"{Protocol}://localhost:{PortNumber}";
}
