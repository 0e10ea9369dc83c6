/*
 * Registers the setup overview's summary cards as scoped IConfigSummary services, so each scope
 * gets new instances and consumers resolve them together as a sequence in registration order.
 */
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Administrators;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Authentication;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Database;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Https;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.InstallAsService;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.Language;
using Oblatix.CyveTor.Server.Setup.Pages.ConfigPages.PortNumber;
using Microsoft.Extensions.DependencyInjection;

namespace Oblatix.CyveTor.Server.Setup.Pages.ConfigPages;

public static class ConfigSummaryServiceCollectionExtensions
{
    /// <summary>
    /// The overview's cards in the order they are shown.
    /// </summary>
    public static IServiceCollection AddConfigSummaries(this IServiceCollection services)
    {
        services.AddScoped<IConfigSummary, ConnectionStringsConfigSummary>();
        services.AddScoped<IConfigSummary, AuthenticationTypeConfigSummary>();
        services.AddScoped<IConfigSummary, AddAdministratorConfigSummary>();
        services.AddScoped<IConfigSummary, LanguageConfigSummary>();
        services.AddScoped<IConfigSummary, PortNumberConfigSummary>();
        services.AddScoped<IConfigSummary, HttpsConfigSummary>();
        // The install-as-service card is added only on Windows, so elsewhere the sequence has six
        // cards and ends with the HTTPS card.
        if (OperatingSystem.IsWindows())
            services.AddScoped<IConfigSummary, InstallAsServiceConfigSummary>();
        return services;
    }
}
