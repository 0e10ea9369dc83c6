namespace CyveTor.Server.Plugins.FreshBooks.Settings;

/// <summary>
/// The settings group "plugins.freshBooks".
/// </summary>
public record FreshBooksSettingsGroup
{
    public Configuration? Configuration { get; init; }

    public AdminUser? AdminUser { get; init; }

    public FreshBooksSettings? Settings { get; init; }

    /// <summary>The FreshBooks API's address; FreshBooks' own when not set.</summary>
    public string? ApiUrl { get; init; }
}
