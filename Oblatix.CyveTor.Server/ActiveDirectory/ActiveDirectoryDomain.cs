/*
 * Holds a directory domain, identified only by its name.
 */
namespace Oblatix.CyveTor.Server.ActiveDirectory;

public record ActiveDirectoryDomain(string Name);
