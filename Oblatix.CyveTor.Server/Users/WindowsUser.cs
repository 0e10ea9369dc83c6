/*
 * Represents a Windows account by its SID string and account name. User details are fetched
 * through an optional delegate keyed by that SID. The lookup is bounded by a timeout combined with
 * the caller's token. It yields null when there is no delegate or the details carry no name.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Extensions;
using Oblatix.CyveTor.Shared.Users;

namespace Oblatix.CyveTor.Server.Users;

[SupportedOSPlatform("windows")]
public class WindowsUser : IUserSource
{
    private readonly Func<string, CancellationToken, Task<UserDetails?>>? _getUserDetailsBySidAsync;

    public string UserType => "Windows";

    public string UserKey { get; }

    public string Username { get; }

    public WindowsUser(string securityId, string username, Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
    {
        UserKey = securityId;
        Username = username;
        _getUserDetailsBySidAsync = getUserDetailsBySidAsync;
    }

    public static WindowsUser Create(WindowsIdentity windowsIdentity, Func<string, CancellationToken, Task<UserDetails?>>? getUserDetailsBySidAsync = null)
    {
        if (windowsIdentity == null)
        {
            throw new ArgumentNullException(nameof(windowsIdentity));
        }
        // An identity without a user SID is rejected as anonymous, since the SID becomes UserKey.
        if (windowsIdentity.User == null)
        {
            throw new ArgumentException("Cannot create anonymous windows user.", nameof(windowsIdentity));
        }

        return new (windowsIdentity.User.ToString(), windowsIdentity.Name, getUserDetailsBySidAsync);
    }

    public async Task<UserDetails?> GetUserDetailsAsync(TimeSpan timeout, CancellationToken cancellationToken)
    {
        // Both token sources are disposed when the method returns, which releases the timeout's
        // timer.
        using var timeoutCancellation = new CancellationTokenSource(timeout);
        // The linked token cancels when either the timeout elapses or the caller cancels. For
        // example, a 30-second timeout cancels the lookup after 30 seconds even if the caller
        // never does.
        using var overallCancellation = CancellationTokenSource.CreateLinkedTokenSource(timeoutCancellation.Token, cancellationToken);
        if (_getUserDetailsBySidAsync != null)
        {
            var userDetails = await _getUserDetailsBySidAsync(UserKey, overallCancellation.Token).ConfigureAwait(false);
            // Details without a name are discarded, and the method returns null.
            if (userDetails is { Name: not null })
            {
                return userDetails;
            }
        }

        return null;
    }
}
