/*
 * Resolves a relative path against the process's current working directory.
 */
namespace Oblatix.CyveTor.Server.Setup.Pages.Exit;

public static class SetupDirectoryService
{
    public static string CombinePathWithCurrentDirectory(string path) => Path.Combine(Directory.GetCurrentDirectory(), path);
}
