/*
 * Serves an HTTP GET at serverStarting/getState that returns the startup services state from the
 * injected accessor, wrapped in a model. No [Authorize] attribute is set here, so the route does
 * not itself require a signed-in user.
 */
using Oblatix.CyveTor.Server.Hosting;
using Microsoft.AspNetCore.Mvc;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Shared.ServerStarting;

[Route("serverStarting")]
public class ServerStartingController : Controller
{
    private readonly StartupServicesStateAccessor _startupServicesStateAccessor;

    public ServerStartingController(StartupServicesStateAccessor startupServicesStateAccessor)
    {
        _startupServicesStateAccessor = startupServicesStateAccessor;
    }

    [Route("getState")]
    [HttpGet]
    public ServerStartingStateModel GetState()
    {
        // State is read from the accessor on every request, so each poll reports the state at that
        // moment.
        return new ServerStartingStateModel(_startupServicesStateAccessor.State);
    }
}
