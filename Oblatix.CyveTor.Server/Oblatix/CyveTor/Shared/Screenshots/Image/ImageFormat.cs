namespace Oblatix.CyveTor.Shared.Screenshots.Image;

/// <summary>
/// The file format screenshots are saved in.
/// </summary>
public enum ImageFormat
{
    Jpg,
    Png,
    Webp,
}
