namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

public static class PostgreSetupHelper
{
    /// <summary>
    /// Values are inserted as given, unescaped; e.g. host "db", port 5432 gives "Server=db;
    /// Port=5432; ...".
    /// </summary>
    public static string BuildConnectionString(string host, int port, string databaseName, string username, string password)
    {
        return $"Server={host}; Port={port}; Database={databaseName}; User Id={username}; Password={password};";
    }
}
