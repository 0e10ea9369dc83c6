namespace Oblatix.CyveTor.Shared.Startup;

/// <summary>
/// The command line: the "setup" verb, "addAdministrator username password", "--port N",
/// "--publicUrl", "--msiUpgrade"; the rest is passed on to the web host.
/// </summary>
public record ServerStartupArguments(bool Setup, string? Port, bool PublicUrl, bool MsiUpgrade, string[] CommandLineArguments)
{
    /// <summary>Username and password of the "addAdministrator" verb.</summary>
    public string[]? AddAdministrator { get; init; }

    public static ServerStartupArguments Parse(string[] args)
    {
        var rest = new List<string>();
        bool setup = false, publicUrl = false, msiUpgrade = false;
        string? port = null;
        string[]? addAdministrator = null;
        for (var i = 0; i < args.Length; i++)
        {
            switch (args[i])
            {
                case "setup" when i == 0:
                    setup = true;
                    break;
                case "addAdministrator" when i == 0 && args.Length >= 3:
                    addAdministrator = [args[1], args[2]];
                    i += 2;
                    break;
                case "--port" when i + 1 < args.Length:
                    port = args[++i];
                    break;
                case "--publicUrl":
                    publicUrl = true;
                    break;
                case "--msiUpgrade":
                    msiUpgrade = true;
                    break;
                default:
                    rest.Add(args[i]);
                    break;
            }
        }
        return new ServerStartupArguments(setup, port, publicUrl, msiUpgrade, rest.ToArray()) { AddAdministrator = addAdministrator };
    }
}
