using Npgsql;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;

public static class PostgreSetupHelper
{
    /// <summary>
    /// Values are quoted where needed, so a password with ";" or "=" stays one value; e.g. host
    /// "db", port 5432 gives "Host=db;Port=5432;...".
    /// </summary>
    public static string BuildConnectionString(string host, int port, string databaseName, string username, string password)
    {
        return new NpgsqlConnectionStringBuilder { Host = host, Port = port, Database = databaseName, Username = username, Password = password }.ConnectionString;
    }
}
