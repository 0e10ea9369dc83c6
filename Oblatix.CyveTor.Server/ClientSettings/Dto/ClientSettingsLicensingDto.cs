/*
 * Holds the license string, encrypted unless it is "trial" or "standard".
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsLicensingDto
    {
        public string License { get; set; }
    }
}
