namespace Oblatix.CyveTor.Server.Security.ServerRoles;

public sealed record ServerRole(string ServerRoleId)
{
    public static readonly ServerRole Administrator = new("Administrator");
}
