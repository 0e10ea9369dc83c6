using Oblatix.CyveTor.Shared.Timelines;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Controllers.Api;

/// <summary>
/// Timelines with the environments and users they refer to.
/// </summary>
public sealed record GetTimelinesResult(Timeline[] Timelines, TimelineEnvironment[] TimelineEnvironments, IReadOnlyDictionary<int, ServerUser> Users);
