/*
 * The states DatabaseStateReader reports for the configured databases.
 */
namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

public enum DatabaseState
{
    UpToDate,
    UpgradeNeeded,
    NotConfigured,
    IncompatibleVersion
}
