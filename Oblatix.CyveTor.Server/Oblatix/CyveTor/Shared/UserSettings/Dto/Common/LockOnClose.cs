namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

/// <summary>
/// Whether the desktop client locks when closed; its values are the client's numbers, none of them
/// read by the server.
/// </summary>
public enum LockOnClose { }
