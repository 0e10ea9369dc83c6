/*
 * Media type names shared by HTTP code; JSON is the only one.
 */
namespace Oblatix.CyveTor.Shared.Http;

public static class MediaTypes
{
    public const string ApplicationJson = "application/json";
}
