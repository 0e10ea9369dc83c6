namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

/// <summary>
/// The legacy lists of what is tracked (whitelist) or left out (blacklist).
/// </summary>
public class TrackingListsDto
{
    public string[]? ProcessWhitelist { get; set; }
    public string[]? ProcessBlacklist { get; set; }
    public string[]? DocumentWhitelist { get; set; }
    public string[]? DocumentBlacklist { get; set; }
    public string[]? WebsiteWhitelist { get; set; }
    public string[]? WebsiteBlacklist { get; set; }
    public string[]? TitleWhitelist { get; set; }
    public string[]? TitleBlacklist { get; set; }
}
