/*
 * Read-only snapshot of one client's environment and stopwatch state for a user, stamped with the
 * UTC time it was stored; ClientStateContainer uses that stamp to expire it.
 */
using System;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.ClientStates;

public class ClientState
{
    public int UserId { get; private set; }

    public SystemEnvironment Environment { get; private set; }

    public StopwatchStateResource StopwatchState { get; private set; }

    public DateTime UpdatedUtcTime { get; private set; }

    public ClientState(int userId, SystemEnvironment environment, StopwatchStateResource stopwatchState, DateTime updatedUtcTime)
    {
        UserId = userId;
        Environment = environment;
        StopwatchState = stopwatchState;
        UpdatedUtcTime = updatedUtcTime;
    }
}
