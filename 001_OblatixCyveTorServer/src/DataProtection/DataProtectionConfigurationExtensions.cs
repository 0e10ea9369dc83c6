using System;
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption.ConfigurationModel;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.DataProtection;

internal static class DataProtectionConfigurationExtensions
{
    public static void AddServerDataProtection(this IServiceCollection services, global::Autofac.IContainer autofac)
    {
        // Windows hosts return before any data protection is registered, so the framework's own
        // defaults are used there.
        if (OperatingSystem.IsWindows()) {
            return;
        }

        services
            .AddDataProtection()
            .AddKeyManagementOptions(x => {
                // Key XML is stored unencrypted by the framework here because the repository
                // encrypts whole files itself.
                x.XmlEncryptor = new global::Microsoft.AspNetCore.DataProtection.XmlEncryption.NullXmlEncryptor();
                x.XmlRepository = autofac.Resolve<CyveTorXmlRepository>();
            });
    }
}
