namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A plug-in's card on the onboarding page; a disabled one shows its action greyed out.
/// </summary>
public record OnboardingConnection(string PluginId, string Name, string Description, bool Disabled, ConnectionAction Action, string Icon);
