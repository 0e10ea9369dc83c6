/*
 * Plain data holder for a role: its id, name, member user list and default flag.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Roles;

public class RoleModel
{
    public string? RoleId { get; set;}
    public string? Name { get; set;}
    public string[]? Users { get; set;}
    public bool? IsDefault { get; set;}
}
