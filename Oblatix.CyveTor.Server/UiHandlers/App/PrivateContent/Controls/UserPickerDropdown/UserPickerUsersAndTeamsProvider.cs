namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Controls.UserPickerDropdown;

/// <summary>
/// The users and teams of the user picker drop-down; registered by RegisterUiHandlers, no handler here calls it yet.
/// </summary>
public class UserPickerUsersAndTeamsProvider
{
}
