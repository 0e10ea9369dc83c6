/*
 * Connection details gathered by setup; DatabaseProvider holds a name such as "MsSql" or
 * "PostgreSql".
 */
namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

public record DatabaseSetupConnectionInfo(
    string DatabaseProvider,
    string ServerName,
    string Username,
    string Password,
    string CoreDatabaseName,
    string ReportsDatabaseName);
