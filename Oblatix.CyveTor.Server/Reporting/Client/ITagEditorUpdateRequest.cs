namespace Oblatix.CyveTor.Server.Reporting.Client;

/// <summary>
/// A tag editor change for a user (null: everyone with TeamId 0, 0: the signed-in user) or a team's
/// members; each user's tag or tag combination is the one of the common id.
/// </summary>
public interface ITagEditorUpdateRequest
{
    int? UserId { get; }

    int? TeamId { get; }

    string CommonId { get; }
}
