/*
 * A tracking schedule, made of an array of per-day entries.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsTrackingScheduleDto
    {
        public ClientSettingsTrackingScheduleDayDto[] Days { get; set; }
    }
}
