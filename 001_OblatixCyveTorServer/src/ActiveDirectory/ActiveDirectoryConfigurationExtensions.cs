using System;
using System.DirectoryServices;
using Autofac;
using Autofac.Core.Registration;

namespace Oblatix.CyveTor.Server.ActiveDirectory;

public static class ActiveDirectoryConfigurationExtensions
{
    public static ContainerBuilder RegisterActiveDirectory(this ContainerBuilder builder)
    {
        // The directory API is registered only on Windows, so resolving IActiveDirectoryApi
        // elsewhere fails.
        if (OperatingSystem.IsWindows()) {
            builder.RegisterType<WindowsActiveDirectoryApi>().As<IActiveDirectoryApi>().SingleInstance();
        }

        return builder;
    }
}
