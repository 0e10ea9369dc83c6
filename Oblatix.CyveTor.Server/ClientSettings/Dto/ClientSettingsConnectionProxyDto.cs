/*
 * Proxy credentials; the password is encrypted by ClientSettingsTransformer.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsConnectionProxyDto
    {
        public string Username { get; set; }
        public string Password { get; set; }
    }
}
