using Autofac;
using Oblatix.CyveTor.Server.ActiveDirectory;
using Oblatix.CyveTor.Server.PrimaryTeams;

namespace Oblatix.CyveTor.Server.Teams;

/// <summary>
/// Teams, primary teams and the directory, with their timers started by the host.
/// </summary>
public class TeamsModule : Module
{
    protected override void Load(ContainerBuilder builder) => builder.RegisterTeams().RegisterPrimaryTeams().RegisterActiveDirectory();
}
