namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.ClientSettings;

/// <summary>
/// The theme as older desktop clients store it; its values are the client's numbers, none of them
/// read by the server.
/// </summary>
public enum LegacyTheme { }
