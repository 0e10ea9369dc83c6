/*
 * Maps an active-time source to a test on timeline schema names. ActiveComputerUsage accepts
 * computer usage only. DayInterval accepts computer usage, application and document.
 */
using Oblatix.CyveTor.Server.Settings;
using Oblatix.CyveTor.Shared.Timelines.ChangeLogs.Schema;

namespace Oblatix.CyveTor.Shared.Activities;

/// <summary>
/// Any other source value, unnamed ones included, falls to the last arm, which accepts only
/// application and document timelines.
/// </summary>
public static class ActiveTimeSourceExtensions
{
    /// <summary>
    /// Whether a timeline of the schema gives work time.
    /// </summary>
    public static Func<string, bool> GetTimelineSchemaFilter(this ActiveTimeSource source) => source switch
    {
        ActiveTimeSource.ActiveComputerUsage => name => name == ChangeLogSchemas.ComputerUsage.Type.Name,
        ActiveTimeSource.DayInterval => name => name == ChangeLogSchemas.ComputerUsage.Type.Name || name == ChangeLogSchemas.Application.Type.Name || name == ChangeLogSchemas.Document.Type.Name,
        _ => name => name == ChangeLogSchemas.Application.Type.Name || name == ChangeLogSchemas.Document.Type.Name,
    };
}
