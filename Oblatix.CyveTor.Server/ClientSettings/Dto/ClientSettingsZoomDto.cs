namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// The client's day view zoom; the server passes it on without reading it.
    /// </summary>
    public class ClientSettingsZoomDto
    {
    }
}
