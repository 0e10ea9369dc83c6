namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    /// <summary>
    /// The settings file handed to new desktop clients: the server to connect to, and whether
    /// users may override it.
    /// </summary>
    public class DeploymentFileDto
    {
        public string _override { get; set; }
        public ClientSettingsServerDto Server { get; set; }
    }
}
