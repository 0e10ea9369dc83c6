/*
 * Screenshot options: enabled flag, directory, environment directory size limit and keep days.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsScreenshotsDto
    {
        public bool? Enabled { get; set; }
        public string Dir { get; set; }
        public int? MaxEnvironmentDirSize { get; set; }
        public int? KeepDays { get; set; }
    }
}
