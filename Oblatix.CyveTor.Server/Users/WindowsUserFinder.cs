/*
 * Turns a user name or a security identifier string into a WindowsUser, and looks up a display
 * name and email for a security identifier. Find and FindBySecurityId both end in
 * FindByIdentityReference, which maps the reference to an account name and hands
 * GetUserDetailsAsync to the WindowsUser for later detail lookups. GetUserDetailsAsync runs the
 * blocking directory queries on a thread-pool task, asking the local machine first and then the
 * domain. Lookup failures are logged or turned into null.
 */
using System;
using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using Oblatix.CyveTor.Shared.Logging;
using Oblatix.CyveTor.Shared.Users;
using Oblatix.CyveTor.Shared.Windows;

namespace Oblatix.CyveTor.Server.Users;

public class WindowsUserFinder : IWindowsUserFinder
{
    [SupportedOSPlatform("windows")]
    public WindowsUser? Find(string username)
    {
        // A bare name gets the machine's NetBIOS domain put in front. A name already holding '\'
        // or '@' is passed through unchanged.
        var usernameWithNetBiosDomain = username.Contains('\\') || username.Contains('@')
            ? username
            : SharedWindowsHelper.GetMachineNetBiosDomain() + @"\" + username;
        var ntAccount = new NTAccount(usernameWithNetBiosDomain);
        try
        {
            // An unknown name makes Translate throw IdentityNotMappedException, a SystemException,
            // so it ends in the null return below.
            return FindByIdentityReference(ntAccount.Translate(typeof(SecurityIdentifier)));
        }
        catch (SystemException)
        {
            return null;
        }
    }

    [SupportedOSPlatform("windows")]
    public WindowsUser? FindBySecurityId(string securityIdentifier)
    {
        return FindByIdentityReference(new SecurityIdentifier(securityIdentifier));
    }

    [SupportedOSPlatform("windows")]
    public Task<UserDetails?> GetUserDetailsAsync(string securityIdentifier, CancellationToken cancellationToken)
    {
        return Task.Run(() =>
        {
            try
            {
                // The domain is queried only when the machine context finds no principal with a
                // name, so a local account wins over a domain one.
                foreach (var contextType in new[] { ContextType.Machine, ContextType.Domain })
                {
                    // GetUserDetails takes no token, so cancellation is only seen before and after
                    // each blocking lookup.
                    cancellationToken.ThrowIfCancellationRequested();
                    var userDetails = GetUserDetails(securityIdentifier, contextType);
                    cancellationToken.ThrowIfCancellationRequested();
                    if (userDetails?.Name != null)
                    {
                        return userDetails;
                    }
                }
            }
            catch (Exception e)
            {
                // A cancellation thrown inside the loop is also caught and logged here, so the
                // task then completes with null rather than as cancelled.
                ApplicationLog.WriteError(e);
            }

            return null;
        }, cancellationToken);
    }

    [SupportedOSPlatform("windows")]
    private UserDetails? GetUserDetails(string securityIdentifier, ContextType contextType)
    {
        try
        {
            using var context = new PrincipalContext(contextType);
            using var principal = UserPrincipal.FindByIdentity(context, securityIdentifier);
            if (principal != null)
            {
                // Falls back to the principal's Name when DisplayName is empty. EmailAddress may
                // be null.
                return new UserDetails(string.IsNullOrEmpty(principal.DisplayName) ? principal.Name : principal.DisplayName, principal.EmailAddress);
            }
        }
        catch (Exception e)
        {
            ApplicationLog.WriteError(e);
        }

        return null;
    }

    [SupportedOSPlatform("windows")]
    private WindowsUser? FindByIdentityReference(IdentityReference identityReference)
    {
        try
        {
            var ntAccount = identityReference.Translate(typeof(NTAccount));

            // GetUserDetailsAsync goes in as a callback, so the returned WindowsUser can fetch its
            // own details later by security identifier.
            return new WindowsUser(identityReference.ToString(), ntAccount.Value, GetUserDetailsAsync);
        }
        catch (IdentityNotMappedException)
        {
        }

        return null;
    }
}
