using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.ProductivityAndCategories.Reports;

/// <summary>
/// A user's time of a day in one group (a productivity, a category id).
/// </summary>
public sealed record UserHourGroupTime<T>(DateOnly Date, int UserId, T Group, TimeSpanSeconds TotalTime);
