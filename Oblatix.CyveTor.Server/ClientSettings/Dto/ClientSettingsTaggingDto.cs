namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// The client's tagging settings; the server passes them on without reading them.
    /// </summary>
    public class ClientSettingsTaggingDto
    {
    }
}
