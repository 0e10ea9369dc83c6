namespace Oblatix.CyveTor.Shared.UserSettings.Dto.Common;

/// <summary>
/// What the desktop client tracks when closed; its values are the client's numbers, none of them
/// read by the server.
/// </summary>
public enum TrackOnClose { }
