/*
 * Optional switch for automatic version checking; null means not set.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsAutomaticVersionCheckDto
    {
        public bool? Enabled { get; set; }
    }
}
