namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// What the client tracks and when; null leaves the client's own setting.
    /// </summary>
    public class ClientSettingsTrackingDto
    {
        public bool? AllowOffTheRecord { get; set; }
        public int? AwayWhenInactiveFor { get; set; }
        public ClientSettingsTrackingTrackingListDto TrackingLists { get; set; }
        public ClientSettingsTrackingScheduleDto Schedule { get; set; }
        public bool? TrackPrivateBrowsing { get; set; }
        public bool? AllowDeleteTrackedDataAndScreenshots { get; set; }
    }
}
