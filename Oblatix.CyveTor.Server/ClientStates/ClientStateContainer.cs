/*
 * Thread-safe in-memory store of the latest client state per user and environment. Set replaces
 * any earlier state for the same pair and stamps the current UTC time. Every read first prunes
 * states older than an hour.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using Oblatix.CyveTor.Server.Resources;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.SystemInformation;

namespace Oblatix.CyveTor.Server.ClientStates;

public class ClientStateContainer
{
    private readonly ConcurrentDictionary<ClientStateKey, ClientState> _clientStates = new();

    public void Set(int userId, SystemEnvironment environment, StopwatchStateResource stopwatchState)
    {
        var key = new ClientStateKey(userId, environment.EnvironmentId);
        var clientState = new ClientState(userId, environment, stopwatchState, DateTime.UtcNow);

        _clientStates[key] = clientState;
    }

    public void Clear()
    {
        _clientStates.Clear();
    }

    public IEnumerable<ClientState> GetAll()
    {
        RemoveOld();

        return _clientStates.Values;
    }

    public ClientState Get(int ownerId, string environmentId)
    {
        RemoveOld();

        return _clientStates.GetValueOrDefault(new ClientStateKey(ownerId, environmentId));
    }

    private void RemoveOld()
    {
        var currentUtcTime = DateTime.UtcNow;

        // The age must be strictly more than an hour: a state stored 61 minutes ago is removed,
        // while one stored exactly 60 minutes ago stays.
        _clientStates.RemoveRange(_clientStates.Where(ct =>(currentUtcTime - ct.Value.UpdatedUtcTime) > TimeSpan.FromHours(1)));
    }
}
