/*
 * Stores the data-protection key ring as encrypted files, one per element, in a DataProtectionKeys
 * folder under the configured data directory. Writing encrypts an element with
 * DataProtectionUtility into '<name>.keys'. Reading decrypts every '.keys' file at the top of that
 * folder and returns those that load. Both directions need DataProtectionUtility's key and IV to
 * be set first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using Oblatix.CyveTor.Server.Authentication.CyveTor;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.AppSettings;
using Microsoft.AspNetCore.DataProtection.Repositories;
using Microsoft.Extensions.Logging;

namespace Oblatix.CyveTor.Server.DataProtection;

internal class CyveTorXmlRepository : IXmlRepository
{
    private readonly IGlobalAppSettingsSnapshot _globalSnapshot;
    private readonly ILogger _logger;

    public CyveTorXmlRepository(IGlobalAppSettingsSnapshot globalSnapshot, ILoggerFactory loggerFactory)
    {
        _globalSnapshot = globalSnapshot;
        _logger = loggerFactory.CreateLogger<CyveTorAuthenticationModule>();
    }

    public IReadOnlyCollection<XElement> GetAllElements()
    {
        var dir = GetKeysDirInfo();

        // A missing folder means no keys have been stored yet, so an empty set is returned rather
        // than an error.
        if (!dir.Exists) {
            return Array.Empty<XElement>();
        }

        return dir
            .EnumerateFileSystemInfos("*.keys", SearchOption.TopDirectoryOnly)
            .Select(GetElementFrom)
            .Where(e => e != null)
            .Cast<XElement>()
            .ToArray();
    }

    public void StoreElement(XElement element, string friendlyName)
    {
        if (element == null) {
            throw new ArgumentNullException(nameof(element));
        }

        // The name becomes the file name, so only letters, digits and the dash of the framework's
        // "key-<guid>" names are allowed, which keeps it free of path separators and dots.
        if (string.IsNullOrEmpty(friendlyName) || !friendlyName.All(c => char.IsLetterOrDigit(c) || c == '-')) {
            throw new InvalidOperationException($"{nameof(friendlyName)} must be specified and must only be letter, digit or dash, '{friendlyName}'");
        }

        var dir = GetKeysDirInfo();

        // Creating the folder does nothing when it already exists; storing a name that is already
        // present overwrites that file.
        dir.Create();

        var filePath = Path.Combine(dir.FullName, $"{friendlyName}.keys");

        _logger.LogInformation($"Storing encryption keys '{friendlyName}' to {filePath}");

        File.WriteAllBytes(filePath, DataProtectionUtility.Encrypt(element));
    }

    private XElement? GetElementFrom(string filePath)
    {
        XElement? element;

        try {
            element = DataProtectionUtility.Decrypt(File.ReadAllBytes(filePath));
        }
        catch (Exception ex) {
            // A file that fails to decrypt or parse is logged, deleted and left out of the result,
            // so later reads no longer see it.
            _logger.LogError(ex, "Error decrypting '{file}'. File will be deleted.", filePath);

            element = null;

            // Delete any file that for whatever reason (mostly corruption) can't be loaded.
            File.Delete(filePath);
        }

        return element;
    }

    private DirectoryInfo GetKeysDirInfo()
    {
        return new DirectoryInfo(Path.Combine(_globalSnapshot.DataDir(), "DataProtectionKeys"));
    }

    /// <summary>
    /// Adapts a FileSystemInfo from the enumeration to the path-based overload.
    /// </summary>
    private XElement? GetElementFrom(FileSystemInfo fileInfo)
    {
        return GetElementFrom(fileInfo.FullName);
    }
}
