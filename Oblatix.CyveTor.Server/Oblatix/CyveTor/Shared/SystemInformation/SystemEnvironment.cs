namespace Oblatix.CyveTor.Shared.SystemInformation;

/// <summary>
/// A client device a user tracks on, by its environment id.
/// </summary>
public record SystemEnvironment(string EnvironmentId);
