namespace CyveTor.Server.Plugins.Scoro.Settings;

/// <summary>
/// A user's Scoro sign-in as sent.
/// </summary>
public record SignInForm(string Account, string Password);
