using System.DirectoryServices.AccountManagement;
using System.Runtime.Versioning;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Helpers;
using Oblatix.CyveTor.Shared.Http;
using Oblatix.CyveTor.Shared.Users;
using Microsoft.AspNetCore.Authorization;
using Microsoft.AspNetCore.Mvc;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;

namespace Oblatix.CyveTor.Server.Controllers.WebSite.Admin.Settings.Setup;

[Route("ui-api/setup")]
public class SetupController : Controller
{
    private readonly IAuthorizationTokenAccessor _authorizationTokenAccessor;
    private readonly GlobalAppSettings _globalAppSettings;
    private readonly IUserDatabase _userDatabase;
    private readonly ILogger<SetupController> _logger;

    public SetupController(
        IAuthorizationTokenAccessor authorizationTokenAccessor,
        GlobalAppSettings globalAppSettings,
        IUserDatabase userDatabase,
        ILogger<SetupController> logger)
    {
        _authorizationTokenAccessor = authorizationTokenAccessor;
        _globalAppSettings = globalAppSettings;
        _userDatabase = userDatabase;
        _logger = logger;
    }

    [HttpGet]
    [Route("")]
    [Authorize]
    public DeploymentFileDto Get()
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);
        var settings = _globalAppSettings.GetSnapshot().GetDeploymentContent();
        // AssertSupported(true) here, versus false in CheckUser, selects how strictly the stored
        // content is checked before use.
        settings.AssertSupported(true);
        return settings;
    }

    [HttpGet]
    [Route("checkUser")]
    [Authorize]
    public async Task<object> CheckUser(string clientUsername, string clientPassword, bool updateClientPassword, CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);
        try
        {
            // An empty or null username is rejected before any lookup.
            if (string.IsNullOrEmpty(clientUsername)) return ClientValidStatus.Invalid;
            var settings = _globalAppSettings.GetSnapshot();
            if (settings.AuthenticationType() == (string)AuthenticationType.CyveTor)
            {
                // Usernames are lowercased before lookup, so "Alice" and "alice" match the same
                // CyveTor user.
                var users = await _userDatabase.GetAsync(UserDatabaseQuery.All.WithUserTypeAndKey(UserType.CyveTor, clientUsername.ToLower()), cancellationToken);
                if (users.Length == 0) return ClientValidStatus.Invalid;
                // If one or more users exist and all have a LockSecret, the result is Locked. If
                // more than one is unlocked, SingleOrDefault throws and the catch below returns
                // Invalid.
                var user = users.SingleOrDefault(a => a.LockSecret == null);
                return user == null ? ClientValidStatus.Locked : ClientValidStatus.Valid;
            }

            var usernameParts = clientUsername.Split('\\');
            if (usernameParts.Length != 2) return ClientValidStatus.Invalid;

            // When the client password is not being changed, the password already stored in the
            // deployment content is validated instead of the posted one.
            if (!updateClientPassword)
            {
                var deploymentContent = _globalAppSettings.GetSnapshot().GetDeploymentContent();
                deploymentContent.AssertSupported(false);
                clientPassword = deploymentContent?.Server?.Password;
            }

            return CheckWindowsUser(usernameParts[0], usernameParts[1], clientPassword) ? ClientValidStatus.Valid : ClientValidStatus.Invalid;
        }
        catch (Exception error)
        {
            // Every failure, including lookup and parsing errors, is logged and reported as
            // Invalid.
            _logger.LogError(error, "Error checking user {user}", clientUsername);
            return ClientValidStatus.Invalid;
        }
    }

    [HttpPost]
    [Route("")]
    [Authorize]
    public object Post(CancellationToken cancellationToken)
    {
        _authorizationTokenAccessor.Token.AssertAuthorized(Operation.CreateSetup);
        Response.ContentType = MediaTypes.ApplicationJson;
        // Makes the browser save the response as CyveTorTrackerSettings.json instead of displaying
        // it.
        Response.Headers.Append("Content-Disposition", "attachment; filename=CyveTorTrackerSettings.json");
        var settings = _globalAppSettings.GetSnapshot().GetDeploymentContent();
        settings ??= new DeploymentFileDto();
        settings.Server ??= new ClientSettingsServerDto();
        settings.Server.Url ??= $@"{Request.Scheme}://{Request.Host}";
        // Every downloaded file carries _override set to "forbid", whatever the stored content
        // held.
        settings._override = "forbid";
        // Indented camelCase output with null properties omitted, so unset values are absent from
        // the file rather than written as null.
        return Json(settings, new JsonSerializerSettings { Formatting = Formatting.Indented, NullValueHandling = NullValueHandling.Ignore, ContractResolver = new CamelCasePropertyNamesContractResolver() });
    }

    [SupportedOSPlatform("windows")]
    private bool CheckWindowsUser(string domain, string userName, string password)
    {
        // A domain equal to this machine's name, compared case-insensitively, is checked against
        // local accounts. Any other domain is checked against the domain controller.
        var type = domain.EqualsIgnoringCase(Environment.MachineName) ? ContextType.Machine : ContextType.Domain;
        try
        {
            using var pc = new System.DirectoryServices.AccountManagement.PrincipalContext(type, domain);
            // The PrincipalContext is disposed as soon as the credentials have been checked.
            return pc.ValidateCredentials(userName, password);
        }
        catch (Exception ex)
        {
            // Connection or lookup errors are logged and treated as invalid credentials.
            _logger.LogError(ex, "Error checking Windows user {user}", userName);
            return false;
        }
    }
}

public class SetupPostViewModel
{
    public string? ServerUrl { get; set; }
    public string? DataFolderOption { get; set; }
    public string? DataFolder { get; set; }
    public string? LogOnAs { get; set; }
    public string? ClientUsername { get; set; }
    public string? ClientPassword { get; set; }
    public bool UpdateClientPassword { get; set; }
    public bool UpdatePassword { get; set; }
    public bool LogOnAsFollowingMtAuth { get; set; }
    public string? ClientUsernameMtAuth { get; set; }
    public bool SendAsFollowingUser { get; set; }

}
