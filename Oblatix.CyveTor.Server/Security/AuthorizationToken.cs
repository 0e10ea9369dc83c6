namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// The operations a user holds on the whole server and on single teams. <see cref="NotSet"/>
/// stands for work outside a signed-in user, such as a user's removal or a timer: the code's own
/// checks pass there, while a web request with it is refused before any handler runs.
/// </summary>
public sealed class AuthorizationToken(IReadOnlySet<Operation> serverOperations, IReadOnlyDictionary<int, IReadOnlySet<Operation>> teamOperations)
{
    public static readonly AuthorizationToken NotSet = new(new HashSet<Operation>(), new Dictionary<int, IReadOnlySet<Operation>>());

    public IReadOnlySet<Operation> ServerOperations { get; } = serverOperations;

    /// <summary>
    /// By team id, the operations held over that team's members.
    /// </summary>
    public IReadOnlyDictionary<int, IReadOnlySet<Operation>> TeamOperations { get; } = teamOperations;
}
