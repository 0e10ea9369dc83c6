namespace Oblatix.CyveTor.Shared.Databases;

/// <summary>
/// The two databases of the server: core (documents, settings) and reports.
/// </summary>
public enum DatabaseTypes
{
    Core,
    Reports
}
