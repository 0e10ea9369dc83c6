/*
 * Holds the forced database password, which the transformer encrypts and decrypts.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsDatabaseDto
    {
        public string ForcedPassword { get; set; }
    }
}
