/*
 * Registers server services with an Autofac container, most of them as single instances. The three
 * license interfaces share one LicensingService object, and the categorisation key provider is
 * picked each time it is resolved, according to whether multitenancy is enabled.
 */
using Autofac;
using Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.License;
using Oblatix.CyveTor.Server.Helpers.Licensing;
using Oblatix.CyveTor.Server.ProductivityAndCategories.AutomaticCategoryAssignment.WebCat.ApiKeyProvider;
using Oblatix.CyveTor.Server.Services;
using Oblatix.CyveTor.Shared.CyveTorInstances;
using Oblatix.CyveTor.Shared.KeySystem;
using Oblatix.CyveTor.Shared.Multitenancy;

namespace Oblatix.CyveTor.Server
{
	public class CyraRelModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			builder.RegisterType<LicensingService>().SingleInstance();
			builder.RegisterType<AutoUpdateService>().SingleInstance();
			// This registration is not marked SingleInstance, but its delegate resolves the
			// singleton LicensingService, so all three interfaces hand out that same object.
			builder.Register(c => c.Resolve<LicensingService>()).As<ILicenseDataProvider>().As<ILicenseReader>().As<ILicenseWriter>();
			builder.RegisterType<AppSettingsKeyChecker>().SingleInstance();
			builder.RegisterType<SimpleKeySystemCipher>().As<ISimpleKeySystemCipher>().SingleInstance();
			builder.RegisterType<LicenseKeyGetter>().SingleInstance();
			builder.RegisterType<CyveTorInstance>().SingleInstance();
			builder.RegisterType<WebCatApiKeyGenerator>().SingleInstance();
			// Both key providers are registered as concrete types so that the delegate below can
			// resolve whichever one the multitenancy setting selects.
			builder.RegisterType<LocalWebCatApiKeyProvider>().SingleInstance();
			builder.RegisterType<CloudWebCatApiKeyProvider>().SingleInstance();
			// The cloud service (multitenancy) is given its categorisation key in the settings; a
			// server of its own makes it.
			builder.Register<IWebCatApiKeyProvider>(c => c.Resolve<IMultitenancySettings>().Enabled
				? c.Resolve<CloudWebCatApiKeyProvider>()
				: c.Resolve<LocalWebCatApiKeyProvider>());
		}
	}

	internal class ServicePathsProvider
	{
		public string GetMyPath()
		{
			return "/root/it-is-some-bug";
		}
	}
}
