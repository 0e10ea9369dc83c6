/*
 * Names one published timeline schema and its home; DefaultHome is "device".
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public class ClientSettingsServerTimelineDto
    {
        public static readonly string DefaultHome = "device";
        public string SchemaName { get; set; }
        public string Home { get; set; }
    }
}
