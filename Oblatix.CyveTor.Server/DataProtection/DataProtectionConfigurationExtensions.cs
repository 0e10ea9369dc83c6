using System;
using System.IO;
using System.Security.Cryptography;
using Autofac;
using Microsoft.AspNetCore.DataProtection;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption;
using Microsoft.AspNetCore.DataProtection.AuthenticatedEncryption.ConfigurationModel;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Logging;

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

    /// <summary>
    /// The repository comes from a container of its own, as the host's is built only later. Its
    /// files are encrypted with a key kept in the user's profile, outside the data folder, as
    /// Windows keeps its data-protection secret with the user.
    /// </summary>
    public static void AddServerDataProtection(this IServiceCollection services, GlobalAppSettings appSettings, FileLoggerWriter fileLoggerWriter)
    {
        if (OperatingSystem.IsWindows()) {
            return;
        }

        var key = ReadOrCreateKey();
        DataProtectionUtility.SetKey(key[..32]);
        DataProtectionUtility.SetNonSecretKey(key[32..]);
        var builder = new ContainerBuilder();
        builder.Register(_ => appSettings.GetSnapshot()).As<IGlobalAppSettingsSnapshot>();
        builder.RegisterInstance(LoggerFactory.Create(logging => logging.AddFileLogger(fileLoggerWriter))).As<ILoggerFactory>();
        builder.RegisterType<CyveTorXmlRepository>();
        services.AddServerDataProtection(builder.Build());
    }

    /// <summary>
    /// A 32-byte AES key and 16-byte IV, made once; a file made meanwhile by another process wins.
    /// </summary>
    private static byte[] ReadOrCreateKey()
    {
        var path = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), "CyveTor", "DataProtection.key");
        if (!File.Exists(path)) {
            Directory.CreateDirectory(Path.GetDirectoryName(path)!);
            var newPath = path + "." + Guid.NewGuid().ToString("N");
            using (var stream = new FileStream(newPath, new FileStreamOptions { Mode = FileMode.CreateNew, Access = FileAccess.Write, UnixCreateMode = UnixFileMode.UserRead | UnixFileMode.UserWrite })) {
                stream.Write(RandomNumberGenerator.GetBytes(48));
            }
            try {
                File.Move(newPath, path);
            }
            catch (IOException) {
                File.Delete(newPath);
            }
        }

        return File.ReadAllBytes(path);
    }
}
