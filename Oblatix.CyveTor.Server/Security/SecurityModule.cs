using Autofac;
using Oblatix.CyveTor.Server.Helpers.Licensing;
using Oblatix.CyveTor.Server.PasswordPolicy;
using Oblatix.CyveTor.Server.Security.SecurityTypes;
using Oblatix.CyveTor.Shared.KeySystem;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server.Security;

/// <summary>
/// Sign-in users, their roles and the current user context. The context is carried by the calls
/// themselves, so every service here is a single instance.
/// </summary>
public class SecurityModule : Module
{
    protected override void Load(ContainerBuilder builder)
    {
        builder.RegisterType<UserContextScopeFactory>()
            .As<IUserContextScopeFactory>().As<IUserAccessor>().As<IAuthorizationTokenAccessor>().As<ITenantAccessor>()
            .SingleInstance();
        builder.RegisterType<UserContextFactory>().SingleInstance();
        builder.RegisterType<AuthorizationReader>().SingleInstance();
        builder.RegisterType<PasswordHasher>().SingleInstance();
        builder.RegisterType<TokenGenerator>().SingleInstance();
        builder.RegisterType<PasswordValidator>().SingleInstance();
        builder.RegisterType<CyveTorSecurity>().As<ISecurityService>().SingleInstance();
        builder.RegisterType<ServerLicenseReader>().As<IServerLicenseReader>().SingleInstance();
        builder.RegisterType<MultitenancySettings>().As<IMultitenancySettings>().SingleInstance();
    }
}
