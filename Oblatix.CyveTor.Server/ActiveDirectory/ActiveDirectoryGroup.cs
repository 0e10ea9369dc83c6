/*
 * A directory group by name, with its security identifier as text.
 */
namespace Oblatix.CyveTor.Server.ActiveDirectory;

public record ActiveDirectoryGroup(string Name, string Sid);
