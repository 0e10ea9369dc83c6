namespace Oblatix.CyveTor.Server.Plugins.Connections;

/// <summary>
/// A plug-in's cards for the current user: the connections made, the ones that can be made and
/// the onboarding card.
/// </summary>
public interface IConnectionProvider
{
    Connection[] GetConnections(ConnectionContext context);

    ConnectionType[] GetConnectionTypes(ConnectionContext context);

    OnboardingConnection? GetHelpConnection(ConnectionContext context);
}
