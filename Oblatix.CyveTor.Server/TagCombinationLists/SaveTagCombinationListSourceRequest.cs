/*
 * Handles the request that sets the tag combination list's source, after checking the caller may
 * edit settings. A File source must name an existing file, and only the source setting is saved
 * for it. Any other source type is saved as Manual, followed by the given list text.
 */
using Oblatix.CyveTor.Server.Security;
using Oblatix.CyveTor.Shared;
using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Server.TagCombinationLists;

/// <summary>
/// Sets where the tag combination list comes from: a file on the server (loaded now and on each
/// change), or by hand with the list's text (TagCombinations).
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record SaveTagCombinationListSourceRequest(TagCombinationListSourceType SourceType, string? SourceFilePath, string? TagCombinations) : IRequest<Unit>;

public class SaveTagCombinationListSourceRequestHandler(TagCombinationListService tagCombinationListService, IAuthorizationTokenAccessor authorizationTokenAccessor)
    : IRequestHandler<SaveTagCombinationListSourceRequest, Unit>
{
    public async Task<Unit> Handle(SaveTagCombinationListSourceRequest request, CancellationToken cancellationToken)
    {
        // This check comes first, so an unauthorized call fails before any file is probed or any
        // setting is saved.
        authorizationTokenAccessor.Token.AssertAuthorized(Operation.EditSettings);
        if (request.SourceType == TagCombinationListSourceType.File)
        {
            // File.Exists returns false for a null or empty path, so a File source without a path
            // fails here too; the path is checked on the server's own file system.
            if (!File.Exists(request.SourceFilePath))
                throw new OperationValidationException($"File {request.SourceFilePath} not found.");
            await tagCombinationListService.SaveSourceSettingsAsync(TagCombinationListSourceSettings.File(request.SourceFilePath), cancellationToken).ConfigureAwait(false);
            return Unit.Value;
        }

        // Every type other than File is treated as Manual. The source is saved before the text, a
        // null text saves an empty list, and the save's result is not used here.
        await tagCombinationListService.SaveSourceSettingsAsync(TagCombinationListSourceSettings.Manual, cancellationToken).ConfigureAwait(false);
        await tagCombinationListService.SaveTagCombinationListAsync(request.TagCombinations ?? "", cancellationToken).ConfigureAwait(false);
        return Unit.Value;
    }
}
