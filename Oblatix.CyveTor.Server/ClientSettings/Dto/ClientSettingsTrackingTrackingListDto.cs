/*
 * Eight string lists: a whitelist and a blacklist each for processes, documents, websites and
 * titles.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// What is tracked (whitelists) or left out (blacklists).
    /// </summary>
    public class ClientSettingsTrackingTrackingListDto
    {
        /// <summary>
        /// No array is initialised here, so each stays null until it is set.
        /// </summary>
        public string[] ProcessWhitelist { get; set; }
        public string[] ProcessBlacklist { get; set; }
        public string[] DocumentWhitelist { get; set; }
        public string[] DocumentBlacklist { get; set; }
        public string[] WebsiteWhitelist { get; set; }
        public string[] WebsiteBlacklist { get; set; }
        public string[] TitleWhitelist { get; set; }
        public string[] TitleBlacklist { get; set; }
    }
}
