/*
 * A closed set of names as a record, so two instances compare equal by Name alone.
 */
namespace Oblatix.CyveTor.Shared.AppSettings;

/// <summary>
/// The values of "web.authentication.type".
/// </summary>
public sealed record AuthenticationType(string Name)
{
    public static readonly AuthenticationType Windows = new("Windows");
    public static readonly AuthenticationType CyveTor = new("CyveTor");
    public static readonly AuthenticationType OpenIdConnect = new("OpenIdConnect");

    /// <summary>
    /// Reads Name directly, so converting a null reference throws NullReferenceException.
    /// </summary>
    public static explicit operator string(AuthenticationType authenticationType) => authenticationType.Name;
}
