/*
 * Paths section, holding only the data directory taken from legacy files.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsPathsDto
    {
        public string DataDir { get; set; }
    }
}
