namespace Oblatix.CyveTor.Server.Security;

public static class AuthorizationTokenTeamExtensions
{
    /// <summary>
    /// The teams over whose members the operation is held.
    /// </summary>
    public static int[] GetAuthorizedTeamIds(this AuthorizationToken token, Operation operation)
        => token.TeamOperations.Where(a => a.Value.Contains(operation)).Select(a => a.Key).ToArray();
}
