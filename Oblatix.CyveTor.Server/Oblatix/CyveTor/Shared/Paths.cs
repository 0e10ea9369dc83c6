namespace Oblatix.CyveTor.Shared;

public static class Paths
{
    /// <summary>
    /// Resolves a relative path against the executable's folder, not the working directory.
    /// </summary>
    public static string GetAbsolutePath(string path)
        => Path.GetFullPath(path, Path.GetDirectoryName(MainAssembly.Current.Location)!);
}
