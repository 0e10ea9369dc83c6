/*
 * Connection section that currently carries only the proxy settings.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsConnectionDto
    {
        public ClientSettingsConnectionProxyDto Proxy { get; set; }
    }
}
