/*
 * Returns the signed-in user's client settings for the day view, reduced to whether deleting
 * tracked data and screenshots is allowed. The handler reads the cached settings JSON for that
 * user and deserializes it with case-insensitive property names. The factory then turns the result
 * into the UI model.
 */
using System.Text.Json;
using Oblatix.CyveTor.Server.ClientSettings;
using Oblatix.CyveTor.Server.ClientSettings.Dto;
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Personal.DayView.UiRequests;

public record UserClientSettingsModelFactory
{
    /// <summary>
    /// The flag defaults to true when the settings object, its Tracking section or the flag itself
    /// is missing.
    /// </summary>
    public static UserClientSettingsModel Create(ClientSettingsDto? clientSettings)
    {
        if(clientSettings is not null)
        {
            return new UserClientSettingsModel(
                AllowDeleteTrackedDataAndScreenshots: clientSettings.Tracking?.AllowDeleteTrackedDataAndScreenshots ?? true
            );
        }

        return new UserClientSettingsModel(AllowDeleteTrackedDataAndScreenshots: true);
    }
}

public class GetUserClientSettingsRequestHandler(
    IUserAccessor userAccessor,
    IClientSettingsCache clientSettingsCache
) : IRequestHandler<GetUserClientSettingsRequest, GetUserClientSettingsResponse>
{
    public Task<GetUserClientSettingsResponse> Handle(
        GetUserClientSettingsRequest request,
        CancellationToken cancellationToken
    )
    {
        // No field of the request is read; the user always comes from userAccessor.
        var user = userAccessor.User;

        var result = clientSettingsCache.Get(user.UserId);

        var clientSettings = JsonSerializer.Deserialize<ClientSettingsDto>(
            result.Content,
            new JsonSerializerOptions { PropertyNameCaseInsensitive = true }
        );

        return Task.FromResult(new GetUserClientSettingsResponse(UserClientSettingsModelFactory.Create(clientSettings)));
    }
}
