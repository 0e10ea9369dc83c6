/*
 * The image formats a client can be told to save screenshots in.
 */
namespace Oblatix.CyveTor.Server.ClientSettings.Dto
{
    public enum ClientSettingsScreenshotsImageFormat
    {
        Jpg,
        Png,
        Webp
    }
}
