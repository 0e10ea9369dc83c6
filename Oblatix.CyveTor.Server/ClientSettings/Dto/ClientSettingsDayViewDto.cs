/*
 * Day view section, holding only its zoom settings.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsDayViewDto
    {
        public ClientSettingsZoomDto Zoom { get; set; }
    }
}
