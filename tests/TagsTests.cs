using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Oblatix.CyveTor.Server.Notifications;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// The tag editor, the add-tag dialog and the tag combination list file on a running server, with
/// tags uploaded and merged into the users' server tag timelines.
/// </summary>
public sealed class TagsTests : RunningServerTests
{
    private const string TagDay = """
        {"schemaName":"CyveTor/Tags","environment":{"environmentId":"laptop-1"},
         "groups":[{"id":"t1","displayName":"Project A","displayKey":"Project A"},{"id":"t2","displayName":"Billable","displayKey":"Billable"}],
         "groupLists":[{"id":"l1","groupIds":["t1","t2"]}],
         "activities":[{"displayName":"Project A, Billable","groupListId":"l1","startTime":"2024-05-06T13:00:00","endTime":"2024-05-06T15:00:00","textData":"<TagActivityTextData><Notes>design</Notes></TagActivityTextData>"}]}
        """;

    private Task<string> UploadAsync() => UploadAsync(TagDay);

    /// <summary>The administrator signed in with the tag day merged into its server tag timeline.</summary>
    private async Task AdministratorWithTagsAsync()
    {
        await SignInAsAdministratorAsync();
        await MergeAsync(await UploadAsync());
    }

    private async Task MergeAsync(string timelineKey) => (await Client.PostAsync($"/ui-api/myTimelines/{timelineKey}/merge", null)).EnsureSuccessStatusCode();

    private async Task<(string Name, double Hours, string? Color)[]> GetTagsAsync(int? userId = null)
        => (await SendAsync("GetTagEditorTagsRequest", new { userId })).GetProperty("tags").EnumerateArray()
            .Select(a => (a.GetProperty("name").GetString()!, a.GetProperty("hours").GetDouble(), a.GetProperty("color").GetString())).ToArray();

    private static string[][] Tags(JsonElement response, string property)
        => response.GetProperty(property).EnumerateArray().Select(a => a.GetProperty("tags").EnumerateArray().Select(t => t.GetString()!).ToArray()).ToArray();

    // J42: the tag editor lists the tags with their hours, the billable label left out, and the
    // combination without labels; a renamed and recoloured tag and combination show so next.
    [Fact]
    public async Task TagEditorListsRenamesAndRecolours()
    {
        await AdministratorWithTagsAsync();
        Assert.Equal([("Project A", 2, "808080")], await GetTagsAsync());
        var combination = (await SendAsync("GetTagEditorTagsRequest", new { })).GetProperty("tagCombinations")[0];
        Assert.Equal("Project A", combination.GetProperty("tag").GetProperty("name").GetString());
        Assert.True(combination.GetProperty("tag").GetProperty("isBillable").GetBoolean());

        await SendAsync("UpdateTagEditorTagRequest", new { updateType = "Group", operation = "Rename", commonId = "Project A", value = "Project B" });
        await SendAsync("UpdateTagEditorTagRequest", new { updateType = "Group", operation = "ChangeColor", commonId = "Project B", value = "ff0000" });
        await SendAsync("UpdateTagEditorTagRequest", new { updateType = "GroupList", operation = "ChangeColor", commonId = "Project B, Billable", value = "00ff00" });
        Assert.Equal([("Project B", 2, "ff0000")], await GetTagsAsync());
        var tag = (await SendAsync("GetTagEditorTagsRequest", new { })).GetProperty("tagCombinations")[0].GetProperty("tag");
        Assert.Equal(("Project B", "#00ff00"), (tag.GetProperty("name").GetString(), tag.GetProperty("color").GetString()));
    }

    // J42: a rename for everyone (archived users too) runs in the background over each user's tags
    // and marks its notification read when done.
    [Fact]
    public async Task RenameForEveryoneRunsInTheBackground()
    {
        var user = await CreateActivatedUserAsync("user@example.com");
        await SignInAsync("user@example.com", Password);
        var userTimelineKey = await UploadAsync();
        await Get<IUserDatabase>().SaveAsync(user.Archive(), CancellationToken.None);
        await AdministratorWithTagsAsync();
        await MergeAsync(userTimelineKey);

        await SendAsync("UpdateTagEditorTagRequest", new { updateType = "GroupList", operation = "Rename", teamId = 0, commonId = "Project A, Billable", value = "Project C" });
        var notifications = Get<NotificationService>();
        var administrator = (await Get<IUserDatabase>().GetAllUsersAsync(CancellationToken.None)).Single(a => a.Username == "admin@example.com");
        for (var i = 0; i < 250 && !(await notifications.GetForUserAsync(administrator.UserId, false, CancellationToken.None)).Any(a => a.IsRead); i++)
            await Task.Delay(20);
        Assert.Equal([("tagEditor.update.inProgress", true)],
            (await notifications.GetForUserAsync(administrator.UserId, false, CancellationToken.None)).Select(a => (a.MessageLocalizationKey, a.IsRead)));
        Assert.Equal([("Project C", 2, "808080")], await GetTagsAsync());
        Assert.Equal([("Project C", 2, "808080")], await GetTagsAsync(user.UserId));

        // A user's id (0: the caller) with team 0 renames that user's tags alone.
        await SendAsync("UpdateTagEditorTagRequest", new { updateType = "GroupList", operation = "Rename", userId = 0, teamId = 0, commonId = "Project C", value = "Project D" });
        for (var i = 0; i < 250 && (await notifications.GetForUserAsync(administrator.UserId, false, CancellationToken.None)).Count(a => a.IsRead) < 2; i++)
            await Task.Delay(20);
        Assert.Equal([("Project D", 2, "808080")], await GetTagsAsync());
        Assert.Equal([("Project C", 2, "808080")], await GetTagsAsync(user.UserId));
    }

    // J43: the add-tag dialog offers the user's recent tag combinations with their notes.
    [Fact]
    public async Task AddTagDialogReturnsRecentTags()
    {
        await AdministratorWithTagsAsync();
        var response = await SendAsync("GetTagsRequest", new { includeExternalSources = true });
        Assert.Equal([["Project A", "Billable"]], Tags(response, "recentTags"));
        Assert.Equal("design", response.GetProperty("recentTags")[0].GetProperty("notes").GetString());
        Assert.Empty(Tags(response, "approvedTags"));
    }

    // J44: a tag combination list file set as the source is loaded, its lines for other users
    // left out; edited on disk, the new list reaches the dialog, which offers only approved
    // recent tags.
    [Fact]
    public async Task TagListFileReachesTheDialog()
    {
        await AdministratorWithTagsAsync();
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsJsonAsync("/ui-api/requests/SaveTagCombinationListSourceRequest",
            new { sourceType = "File", sourceFilePath = "/none/tags.txt" })).StatusCode);
        var file = Path.Combine(Directory.CreateTempSubdirectory().FullName, "tags.txt");
        await File.WriteAllTextAsync(file, "# approved\nProject A, Billable\nProject X | someone@example.com\n");
        await SendAsync("SaveTagCombinationListSourceRequest", new { sourceType = "File", sourceFilePath = file });

        async Task<JsonElement> WaitForApprovedAsync(string first)
        {
            var response = await SendAsync("GetTagsRequest", new { });
            for (var i = 0; i < 250 && Tags(response, "approvedTags").FirstOrDefault()?.First() != first; i++)
            {
                await Task.Delay(20);
                response = await SendAsync("GetTagsRequest", new { });
            }
            return response;
        }

        var response = await WaitForApprovedAsync("Project A");
        Assert.Equal([["Project A", "Billable"]], Tags(response, "approvedTags"));
        Assert.Equal([["Project A", "Billable"]], Tags(response, "recentTags"));

        await File.WriteAllTextAsync(file, "Project Y\n");
        response = await WaitForApprovedAsync("Project Y");
        Assert.Equal([["Project Y"]], Tags(response, "approvedTags"));
        Assert.Empty(Tags(response, "recentTags"));
    }

    // Another user's tags need EditContent over that user, the tag list source EditSettings; an
    // unknown tag is not found.
    [Fact]
    public async Task TagEditsAreRefused()
    {
        await CreateActivatedUserAsync("user@example.com");
        await SignInAsync("user@example.com", Password);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.PostAsJsonAsync("/ui-api/requests/UpdateTagEditorTagRequest",
            new { updateType = "Group", operation = "Delete", commonId = "none" })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.PostAsJsonAsync("/ui-api/requests/GetTagEditorTagsRequest", new { userId = 999 })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.PostAsJsonAsync("/ui-api/requests/GetTagsRequest", new { userId = 999 })).StatusCode);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.PostAsJsonAsync("/ui-api/requests/SaveTagCombinationListSourceRequest",
            new { sourceType = "Manual", tagCombinations = "x" })).StatusCode);
    }
}
