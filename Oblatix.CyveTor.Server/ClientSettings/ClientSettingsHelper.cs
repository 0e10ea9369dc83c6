/*
 * Converts screenshot image formats between the client settings enum and the imaging enum.
 */
using System;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Shared.Screenshots.Image;

namespace Oblatix.CyveTor.Server.ClientSettings;

public static class ClientSettingsHelper
{
    /// <summary>
    /// An extension on the nullable enum, so a possibly unset DTO value can be converted directly.
    /// </summary>
    public static ImageFormat ConvertToScreenshotImageFormat(this ClientSettingsScreenshotsImageFormat? format)
    {
        switch (format)
        {
            case ClientSettingsScreenshotsImageFormat.Jpg:
                return ImageFormat.Jpg;
            case ClientSettingsScreenshotsImageFormat.Png:
                return ImageFormat.Png;
            case ClientSettingsScreenshotsImageFormat.Webp:
                return ImageFormat.Webp;
            // Null, or any value other than Jpg, Png and Webp, is rejected here.
            default:
                throw new ArgumentOutOfRangeException(nameof(format), format, "Unsupported screenshot image format");
        }
    }

    public static ClientSettingsScreenshotsImageFormat ConvertToClientSettingsScreenshotFormat(ImageFormat? format)
    {
        switch (format)
        {
            case ImageFormat.Jpg:
                return ClientSettingsScreenshotsImageFormat.Jpg;
            case ImageFormat.Png:
                return ClientSettingsScreenshotsImageFormat.Png;
            case ImageFormat.Webp:
                return ClientSettingsScreenshotsImageFormat.Webp;
            // Unlike the opposite direction, a null or unknown format falls back to Jpg instead of
            // throwing.
            default:
                return ClientSettingsScreenshotsImageFormat.Jpg;
        }
    }
}
