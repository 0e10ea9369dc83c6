namespace Oblatix.CyveTor.Server.Security.ServerRoles;

/// <summary>
/// A role and the operations it grants where it is held. A member of NoUiPermissions gets no
/// operation at all, whatever else it holds.
/// </summary>
public sealed record ServerRole(string ServerRoleId, IReadOnlySet<Operation> Operations)
{
    public static readonly ServerRole Administrator = new("Administrator", Enum.GetValues<Operation>().ToHashSet());

    public static readonly ServerRole ContentEditor = new("ContentEditor", new HashSet<Operation>
    {
        Operation.UiAccess, Operation.UiReportsAccess, Operation.EditContent, Operation.EditLeave, Operation.EditTimelines,
        Operation.ViewTimelines, Operation.ViewUsers, Operation.EditProductivity
    });

    public static readonly ServerRole NoUiPermissions = new("NoUiPermissions", new HashSet<Operation>());

    public static readonly ServerRole[] All = [Administrator, ContentEditor, NoUiPermissions];
}
