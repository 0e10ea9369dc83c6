/*
 * A record holding only a day's active time, as TimeSpanSeconds.
 */
using Oblatix.CyveTor.Shared.Time;

namespace Oblatix.CyveTor.Server.Workplaces;

public sealed record DayWorkplaceTime(TimeSpanSeconds ActiveTime);
