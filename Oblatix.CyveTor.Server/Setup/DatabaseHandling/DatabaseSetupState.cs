namespace Oblatix.CyveTor.Server.Setup.DatabaseHandling;

/// <summary>
/// What one visitor chose in the database pages so far.
/// </summary>
public class DatabaseSetupState
{
    public string? DatabaseProvider { get; set; }
    public string? ServerName { get; set; }
    public string? AdminUsername { get; set; }
    public string? AdminPassword { get; set; }

    public void Clear()
    {
        DatabaseProvider = ServerName = AdminUsername = AdminPassword = null;
    }
}
