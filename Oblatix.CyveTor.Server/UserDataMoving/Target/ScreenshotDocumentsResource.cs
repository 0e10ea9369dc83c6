/*
 * Identifies one screenshot's documents by user, environment, screenshot time and sequence. Create
 * fills all four properties from its arguments. The settable properties also allow construction
 * without them.
 */
using System;

namespace Oblatix.CyveTor.Server.UserDataMoving.Target;

public class ScreenshotDocumentsResource
{
    public string? OpenIdConnectUserId { get; set; }

    public string? EnvironmentId { get; set; }

    public DateTimeOffset ScreenshotTime { get; set; }

    public long Sequence { get; set; }

    public static ScreenshotDocumentsResource Create(string openIdConnectUserId, string environmentId, DateTimeOffset screenshotTime, long sequence)
    {
        return new ScreenshotDocumentsResource()
        {
            OpenIdConnectUserId = openIdConnectUserId,
            EnvironmentId = environmentId,
            ScreenshotTime = screenshotTime,
            Sequence = sequence,
        };
    }
}
