/*
 * Value key for client states: two instances with the same user id and environment id compare
 * equal and hash alike, so lookups with a freshly built key find the stored entry.
 */
namespace Oblatix.CyveTor.Server.ClientStates;

public class ClientStateKey
{
    public int UserId { get; }

    public string EnvironmentId { get; }

    public ClientStateKey(int userId, string environmentId)
    {
        UserId = userId;
        EnvironmentId = environmentId;
    }

    public override bool Equals(object obj)
    {
        return Equals(obj as ClientStateKey);
    }

    public override int GetHashCode()
    {
        return UserId * 397 ^ (EnvironmentId?.GetHashCode() ?? 0);
    }

    protected bool Equals(ClientStateKey other)
    {
        return other != null && UserId == other.UserId && string.Equals(EnvironmentId, other.EnvironmentId);
    }
}
