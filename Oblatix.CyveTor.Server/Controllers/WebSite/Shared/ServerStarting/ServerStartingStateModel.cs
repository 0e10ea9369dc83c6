/*
 * Wraps the startup services state as the getState response body.
 */
using Oblatix.CyveTor.Server.Hosting;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.ServerStarting;

public record ServerStartingStateModel(StartupServicesState State);
