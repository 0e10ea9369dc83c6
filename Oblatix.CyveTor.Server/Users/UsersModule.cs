/*
 * Registers the user services with Autofac, each as a single instance shared for the container's
 * life. UserService resolves both through IUserService and as its own type, and the cleanup
 * service joins the other IStartupService registrations.
 */
using Autofac;
using Oblatix.CyveTor.Server.Screenshots;
using Oblatix.CyveTor.Server.Teams;
using Oblatix.CyveTor.Server.Users.Filtering;
using Oblatix.CyveTor.Shared.StartupServices;

namespace Oblatix.CyveTor.Server.Users;

public class UsersModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<UserService>().As<IUserService>().AsSelf().SingleInstance();
        builder.RegisterType<WindowsUserFinder>().As<IWindowsUserFinder>().SingleInstance();
        builder.RegisterType<VisibleUsersChecker>().SingleInstance();
        builder.RegisterType<TeamMembersChecker>().SingleInstance();
        builder.RegisterType<ScreenshotsDiagnosticsService>().SingleInstance();
        builder.RegisterType<UserCleanupStartupService>().As<IStartupService>().SingleInstance();
    }
}
