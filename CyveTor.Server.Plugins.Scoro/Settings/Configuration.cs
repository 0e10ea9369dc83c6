namespace CyveTor.Server.Plugins.Scoro.Settings;

/// <summary>
/// The administrator's connection to Scoro: the company account id, the subdomain of
/// {subDomain}.scoro.com and the API key.
/// </summary>
public record Configuration(string CompanyId, string SubDomain, string ApiKey);
