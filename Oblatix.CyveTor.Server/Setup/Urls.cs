namespace Oblatix.CyveTor.Server.Setup;

/// <summary>
/// The wizard's pages, relative to the base URI (no leading slash), as NavigationManager and
/// SettingsLayout's back link take them.
/// </summary>
public static class Urls
{
    public static string Index() => "";

    public static string DatabaseProviders() => "databaseProviders";

    public static string DatabaseAdministratorCredentials() => "databaseAdminCredentials";

    /// <summary>
    /// Without an argument the page creates new databases; with one ("") it takes existing ones.
    /// </summary>
    public static string DatabaseSettings(string? newDb = null) => newDb is null ? "databaseSettings?newDb=true" : "databaseSettings";

    public static string ConnectionStrings(string? query = null) => "connectionStrings";

    public static string Authentication(string query) => "authentication";

    public static string Https(string query) => "https";

    public static string Language() => "language";

    public static string PortNumber() => "portNumber";

    public static string AddAdministrator() => "addAdministrator";

    public static string Exit() => "exit";

    /// <param name="returnUrl">Already a query value.</param>
    public static string Error(string message, string returnUrl) => $"error?message={Uri.EscapeDataString(message)}&returnUrl={returnUrl}";
}
