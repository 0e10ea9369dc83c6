using Autofac;
using Oblatix.CyveTor.Server.Services;

namespace Oblatix.CyveTor.Server
{
	public class CyraRelModule : Module
	{
		protected override void Load(ContainerBuilder builder)
		{
			// Both services are single instances, so any state they hold is shared across all
			// requests.
			builder.RegisterType<LicensingService>().SingleInstance();
			builder.RegisterType<AutoUpdateService>().SingleInstance();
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
