using System.Net;
using System.Net.Http.Json;
using System.Text.Json;
using Oblatix.CyveTor.Server.Reporting.Activities;
using Oblatix.CyveTor.Shared.Users;

namespace CyveTor.Server.Tests;

/// <summary>
/// A day uploaded through the legacy resources, then listed, filtered, edited, searched and merged
/// on a running server; and the activity reader's cache.
/// </summary>
public sealed class TimelinesTests : RunningServerTests
{
    private const string Day = """
        {"schemaName":"CyveTor/Applications","environment":{"environmentId":"laptop-1","deviceSystemName":"LAPTOP-1"},"deviceDisplayName":"Laptop",
         "folders":[{"id":"f1","displayName":"Office","displayKey":"office"}],
         "groups":[{"id":"g1","displayName":"Editor","displayKey":"editor.exe","folderId":"f1"},{"id":"g2","displayName":"Browser","displayKey":"browser.exe"}],
         "activities":[{"displayName":"report.docx","groupId":"g1","startTime":"2024-05-06T09:00:00","endTime":"2024-05-06T10:30:00"},
                       {"displayName":"Issue tracker","groupId":"g2","startTime":"2024-05-06T10:30:00","endTime":"2024-05-06T11:00:00",
                        "textData":"<ApplicationActivityTextData><Notes>ticket 42</Notes></ApplicationActivityTextData>"}]}
        """;

    private const string TagDay = """
        {"schemaName":"CyveTor/Tags","environment":{"environmentId":"laptop-1"},
         "groups":[{"id":"t1","displayName":"Project A","displayKey":"Project A"},{"id":"t2","displayName":"Billable","displayKey":"Billable"}],
         "groupLists":[{"id":"l1","groupIds":["t1","t2"]}],
         "activities":[{"displayName":"Project A, Billable","groupListId":"l1","startTime":"2024-05-06T13:00:00","endTime":"2024-05-06T15:00:00"}]}
        """;

    private async Task<string[]> FilterAsync(string timelineKey, string filter)
        => (await SendAsync("FilterTimelineActivitiesRequest", new { timelineKey, date = "2024-05-06", filter }))
            .GetProperty("activityIds").EnumerateArray().Select(a => a.GetString()!).ToArray();

    private async Task<string[]> SearchAsync(string filter)
        => (await SendAsync("SearchRequest", new { from = "2024-05-06", to = "2024-05-06", filter }))
            .GetProperty("items").EnumerateArray().Select(a => a.GetProperty("title").GetString()!).ToArray();

    // J38/J39: a user's uploaded day shows in the users/devices/timelines list under its device, and
    // is new to a page that lists no timelines; archived, others see the user only on days with data.
    [Fact]
    public async Task UploadedDayShowsInTheTimelinesList()
    {
        var user = await CreateActivatedUserAsync("user@example.com");
        await SignInAsync("user@example.com", Password);
        var timelineKey = await UploadAsync(Day);

        var device = (await Client.GetFromJsonAsync<JsonElement>("/ui-api/userAndEnvironments"))[0].GetProperty("environments")[0];
        Assert.Equal("Laptop", device.GetProperty("deviceName").GetString());
        Assert.Equal(timelineKey, device.GetProperty("timelines")[0].GetProperty("timelineKey").GetString());
        Assert.True(await (await Client.PostAsJsonAsync("/ui-api/timelines/checkForNew", Array.Empty<string>())).Content.ReadFromJsonAsync<bool>());
        Assert.False(await (await Client.PostAsJsonAsync("/ui-api/timelines/checkForNew", new[] { timelineKey })).Content.ReadFromJsonAsync<bool>());

        await Get<IUserDatabase>().SaveAsync(user.Archive(), CancellationToken.None);
        await SignInAsAdministratorAsync();
        Assert.Equal(1, (await Client.GetFromJsonAsync<JsonElement>("/ui-api/userAndEnvironments?date=2024-05-06")).GetArrayLength());
        Assert.Equal(0, (await Client.GetFromJsonAsync<JsonElement>("/ui-api/userAndEnvironments?date=2024-05-07")).GetArrayLength());
    }

    // J40: the day is filtered by a word of a name or note; a deleted activity is gone from the
    // next read; the administrator may edit as another user, a user alone may not.
    [Fact]
    public async Task DayIsFilteredAndAnActivityDeleted()
    {
        await SignInAsAdministratorAsync();
        Assert.False((await SendAsync("GetCanEditAsAnotherUserRequest", new { })).GetProperty("canEditAsAnotherUser").GetBoolean());
        await CreateActivatedUserAsync("user@example.com");
        Assert.True((await SendAsync("GetCanEditAsAnotherUserRequest", new { })).GetProperty("canEditAsAnotherUser").GetBoolean());
        var timelineKey = await UploadAsync(Day);

        Assert.Equal(["5"], await FilterAsync(timelineKey, "TICKET"));
        Assert.Equal(["4"], await FilterAsync(timelineKey, "editor"));
        await SendAsync("DeleteActivityRequest", new { timelineKey, activityId = 4 });
        Assert.Equal(["5"], await FilterAsync(timelineKey, ""));
    }

    // J41: search finds an activity by its name within the day.
    [Fact]
    public async Task SearchFindsAnActivityByName()
    {
        await SignInAsAdministratorAsync();
        await UploadAsync(Day);
        Assert.Equal(["report.docx"], await SearchAsync("report"));
        Assert.Equal(["report.docx", "Issue tracker"], await SearchAsync(""));
    }

    // J37: a device's tag timeline is listed as mergeable; merged, it is gone and its activities
    // are in the server tag timeline, which can't be merged into itself.
    [Fact]
    public async Task TagTimelineIsMergedIntoTheServerTagTimeline()
    {
        await SignInAsAdministratorAsync();
        var timelineKey = await UploadAsync(TagDay);
        var listed = (await Client.GetFromJsonAsync<JsonElement>("/ui-api/myTimelines")).EnumerateArray().Single();
        Assert.True(listed.GetProperty("canMerge").GetBoolean());

        Assert.Equal(HttpStatusCode.NoContent, (await Client.PostAsync($"/ui-api/myTimelines/{timelineKey}/merge", null)).StatusCode);
        var serverTagTimeline = (await Client.GetFromJsonAsync<JsonElement>("/ui-api/myTimelines")).EnumerateArray().Single();
        Assert.False(serverTagTimeline.GetProperty("canMerge").GetBoolean());
        Assert.Equal(["Project A, Billable"], await SearchAsync("project"));
        var merged = serverTagTimeline.GetProperty("timelineKey").GetString();
        Assert.Equal(HttpStatusCode.BadRequest, (await Client.PostAsync($"/ui-api/myTimelines/{merged}/merge", null)).StatusCode);
    }

    // J37/J40: without EditTimelines no merge; an unknown timeline is not found.
    [Fact]
    public async Task MergeAndDeleteAreRefused()
    {
        await CreateActivatedUserAsync("user@example.com");
        await SignInAsync("user@example.com", Password);
        var timelineKey = await UploadAsync(TagDay);
        Assert.Equal(HttpStatusCode.Forbidden, (await Client.PostAsync($"/ui-api/myTimelines/{timelineKey}/merge", null)).StatusCode);
        Assert.Equal(HttpStatusCode.NotFound, (await Client.PostAsJsonAsync("/ui-api/requests/DeleteActivityRequest", new { timelineKey = "none", activityId = 1 })).StatusCode);
    }

    // The reader cache answers a key once until it has not been used for 10 seconds.
    [Fact]
    public async Task ReaderCacheExpiresAfterAccess()
    {
        var cache = new ActivityReaderCache<string>();
        var reads = 0;
        Task<string> ReadAsync() => Task.FromResult($"read {++reads}");
        Assert.Equal("read 1", await cache.GetAsync("key", ReadAsync));
        Assert.Equal("read 1", await cache.GetAsync("key", ReadAsync));
        await Task.Delay(TimeSpan.FromSeconds(10.5));
        Assert.Equal("read 2", await cache.GetAsync("key", ReadAsync));
    }
}
