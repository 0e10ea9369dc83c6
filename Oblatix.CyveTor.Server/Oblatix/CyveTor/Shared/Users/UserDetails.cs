/*
 * Carries a user's optional display name and email address.
 */
namespace Oblatix.CyveTor.Shared.Users;

public sealed record UserDetails(string? Name, string? Email);
