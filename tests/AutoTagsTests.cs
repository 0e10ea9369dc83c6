/*
 * Integration tests on a running server that upload timelines as JSON, send UI requests by name
 * and inspect the JSON answers, plus one unit test of the rule query compiler. Day holds three
 * application activities on one laptop, and TagDay holds a hand tag overlapping them. AutoTags
 * holds two rule sets: one picks editor time outside drafts, the other browser time whose notes
 * mention ticket.
 */
using System.Net.Http.Json;
using System.Text.Json;
using Oblatix.CyveTor.Shared.CyveTorGrammar.QueryEvaluation;
using Oblatix.CyveTor.Shared.Reporting.ActivityReport.ActivityReader;

namespace CyveTor.Server.Tests;

/// <summary>
/// Auto-tag rule sets uploaded with a user's auto-tag timeline, listed, opened, exported, renamed
/// in a preview, their group picker, and the auto-tag timeline read from the owner's other timelines.
/// </summary>
public sealed class AutoTagsTests : RunningServerTests
{
    private const string Day = """
        {"schemaName":"CyveTor/Applications","environment":{"environmentId":"laptop-1","deviceSystemName":"LAPTOP-1"},"deviceDisplayName":"Laptop",
         "groups":[{"id":"g1","displayName":"Editor","displayKey":"editor.exe"},{"id":"g2","displayName":"Browser","displayKey":"browser.exe"}],
         "activities":[{"displayName":"report.docx","groupId":"g1","startTime":"2024-05-06T09:00:00","endTime":"2024-05-06T10:30:00"},
                       {"displayName":"Issue tracker","groupId":"g2","startTime":"2024-05-06T10:30:00","endTime":"2024-05-06T11:00:00",
                        "textData":"<ApplicationActivityTextData><Notes>ticket 42</Notes></ApplicationActivityTextData>"},
                       {"displayName":"draft.docx","groupId":"g1","startTime":"2024-05-06T11:00:00","endTime":"2024-05-06T11:30:00"}]}
        """;

    private const string TagDay = """
        {"schemaName":"CyveTor/Tags","environment":{"environmentId":"laptop-1"},
         "groups":[{"id":"t1","displayName":"Meeting","displayKey":"Meeting"}],
         "activities":[{"displayName":"Meeting","groupId":"t1","startTime":"2024-05-06T10:00:00","endTime":"2024-05-06T10:15:00"}]}
        """;

    private const string AutoTags = """
        {"schemaName":"CyveTor/AutoTags","environment":{"environmentId":"laptop-1"},
         "autoTagSettings":{"autoTags":[
           {"id":"a1","name":"Project A, Billable","rules":[{"timeline":{"schemaName":"CyveTor/Applications"},
             "query":"group = editor.exe and device = laptop and not name contains draft","createdUtc":"2024-05-01T00:00:00Z"}]},
           {"id":"a2","name":"Research","notes":"reading","rules":[{"timeline":{"schemaName":"CyveTor/Applications"},
             "query":"notes contains \"ticket\"","createdUtc":"2024-05-03T00:00:00Z"}]}]}}
        """;

    /// <summary>
    /// Collects each item's name in order, so assertions on the result also check the order.
    /// </summary>
    private static string[] Names(JsonElement items) => items.EnumerateArray().Select(a => a.GetProperty("name").GetString()!).ToArray();

    // J45: the uploaded rule sets are listed newest rule first, one is opened with the others'
    // names, and the settings are exported without ids.
    [Fact]
    public async Task RuleSetsAreListedOpenedAndExported()
    {
        await SignInAsAdministratorAsync();
        Assert.Equal(JsonValueKind.Null, (await SendAsync("GetAutoTagsRequest", new { })).GetProperty("autoTags").ValueKind);
        await UploadAsync(AutoTags);

        // Research comes first because its rule's createdUtc is later than that of the other set.
        Assert.Equal(["Research", "Project A, Billable"], Names((await SendAsync("GetAutoTagsRequest", new { })).GetProperty("autoTags")));
        var opened = await SendAsync("GetAutoTagRequest", new { autoTagId = "a1" });
        Assert.Equal("Project A, Billable", opened.GetProperty("autoTag").GetProperty("name").GetString());
        Assert.Equal("Applications", opened.GetProperty("autoTag").GetProperty("ruleTimelineNames")[0].GetString());
        Assert.Equal(["Research"], opened.GetProperty("otherAutoTagNames").EnumerateArray().Select(a => a.GetString()));
        Assert.Equal(JsonValueKind.Null, (await SendAsync("GetAutoTagRequest", new { autoTagId = "none" })).GetProperty("autoTag").ValueKind);

        var settings = (await SendAsync("GetAutoTagSettingsRequest", new { })).GetProperty("autoTagSettings");
        var exported = (await SendAsync("ExportAutoTagSettingsRequest", new { autoTagSettings = settings })).GetProperty("serializedAutoTagSettings").GetString()!;
        var autoTags = JsonDocument.Parse(exported).RootElement.GetProperty("autoTags");
        // The export keeps the upload order, unlike the listing, and its queries keep their
        // quotes.
        Assert.Equal(["Project A, Billable", "Research"], Names(autoTags));
        Assert.Equal("notes contains \"ticket\"", autoTags[1].GetProperty("rules")[0].GetProperty("query").GetString());
        // The id a1 occurs nowhere in the exported text, so ids are dropped from it.
        Assert.DoesNotContain("a1", exported);
    }

    // J45: renaming "Project B" to "Project A" merges it into the existing "Project A" (its rules
    // after those of the base) and rewrites the references to it.
    [Fact]
    public async Task FindAndReplacePreviewMergesCollidingRuleSets()
    {
        await SignInAsAdministratorAsync();
        object Rule(string query) => new { timeline = new { schemaName = "CyveTor/Applications" }, query, createdUtc = "2024-05-01T00:00:00Z" };
        var existing = new object[]
        {
            new { id = "1", name = "Project B", order = 0, rules = new[] { Rule("group = b"), Rule("group = a") }, applyToTheseAutoTags = Array.Empty<string>() },
            new { id = "2", name = "Project A", order = 1, rules = new[] { Rule("group = a") }, applyToTheseAutoTags = Array.Empty<string>() },
            new { id = "3", name = "Other", order = 2, rules = Array.Empty<object>(), applyToTheseAutoTags = new[] { "Project B" } },
        };

        // Only rule set 1 is selected, and find matches its name ignoring case, so Project B is
        // the one renamed.
        var tags = (await SendAsync("GetAutoTagsAfterReplaceRequest", new { existingAutoTags = existing, selectedAutoTagIds = new[] { "1" }, find = "project b", replace = "Project A" }))
            .GetProperty("autoTags");
        // The renamed set collides with Project A and is folded into it, so two sets remain and
        // the merged one keeps the existing id 2.
        Assert.Equal(["Project A", "Other"], Names(tags));
        Assert.Equal("2", tags[0].GetProperty("id").GetString());
        // The merged rules keep the base's group = a first and add only group = b, so Project B's
        // duplicate group = a is dropped.
        Assert.Equal(["group = a", "group = b"], tags[0].GetProperty("rules").EnumerateArray().Select(a => a.GetProperty("query").GetString()));
        // Other's reference to Project B is rewritten to the new name.
        Assert.Equal("Project A", tags[1].GetProperty("applyToTheseAutoTags")[0].GetString());
    }

    // J45: the group picker lists the applications by time (30 + 40 minutes as 4200 s, not 4199),
    // and the computer-usage keys by name.
    [Fact]
    public async Task GroupPickerListsGroupsByTime()
    {
        await SignInAsAdministratorAsync();
        await UploadAsync(Day);
        await UploadAsync("""
            {"schemaName":"CyveTor/Applications","environment":{"environmentId":"laptop-1"},"groups":[{"id":"g3","displayName":"Player","displayKey":"player.exe"}],
             "activities":[{"displayName":"a","groupId":"g3","startTime":"2024-05-07T09:00:00","endTime":"2024-05-07T09:30:00"},
                           {"displayName":"b","groupId":"g3","startTime":"2024-05-07T09:30:00","endTime":"2024-05-07T10:10:00"}]}
            """);

        var groups = (await SendAsync("GetGroupsForAutoTagRuleGroupPickerRequest", new { timelineSchemaName = "CyveTor/Applications" })).GetProperty("groups");
        // Day gives editor.exe 90 + 30 = 120 minutes (7200 s) and browser.exe 30 minutes (1800 s).
        // The extra upload gives player.exe 30 + 40 minutes (4200 s). Groups are therefore summed
        // across uploads and sorted by total time, largest first.
        Assert.Equal(["editor.exe", "player.exe", "browser.exe"], groups.EnumerateArray().Select(a => a.GetProperty("key").GetString()));
        Assert.Equal([7200L, 4200L, 1800L], groups.EnumerateArray().Select(a => a.GetProperty("totalTime").GetProperty("seconds").GetInt64()));
        var usage = (await SendAsync("GetGroupsForAutoTagRuleGroupPickerRequest", new { timelineSchemaName = "CyveTor/ComputerUsage" })).GetProperty("groups");
        Assert.Equal(["Active", "Away", "Power off", "Session locked"], usage.EnumerateArray().Select(a => a.GetProperty("displayName").GetString()));
    }

    // J45: reading the auto-tag timeline gives each rule set's tags over the time its rules match,
    // less the time tagged by hand; the device keeps its name through uploads that name none, and
    // "Billable" makes the activities billable as hand tags.
    [Fact]
    public async Task AutoTagTimelineIsReadFromTheOwnersTimelines()
    {
        await SignInAsAdministratorAsync();
        await UploadAsync(Day);
        await UploadAsync(TagDay);
        // The key returned for the AutoTags upload names the auto-tag timeline read below.
        var autoTagKey = await UploadAsync(AutoTags);

        var activities = await Get<IActivityReader>().GetAsync(new GetActivitiesQuery.General([autoTagKey]), CancellationToken.None).ToArrayAsync();
        // Worked through: Project A matches report.docx from 09:00 to 10:30 but not draft.docx,
        // and the hand tag from 10:00 to 10:15 is cut out of it, splitting it in two. Research
        // matches the browser activity from 10:30 to 11:00, whose notes hold ticket 42.
        Assert.Equal(["Project A, Billable 09:00-10:00", "Project A, Billable 10:15-10:30", "Research 10:30-11:00"],
            activities.Select(a => $"{a.Name} {a.StartTime.ToString("HH:mm")}-{a.EndTime.ToString("HH:mm")}"));
        Assert.All(activities, a => Assert.Equal(autoTagKey, a.Timeline.TimelineKey));
        // The comma in the rule set's name splits it into two groups, Project A and Billable.
        Assert.Equal(["Project A", "Billable"], activities[0].GroupList!.Groups.Select(a => a.Key));
        Assert.Equal([true, true, false], activities.Select(a => a.IsBillable));
        Assert.Equal("reading", activities[2].Notes);
    }

    // The rule grammar: fields with several values, =, != and contains ignoring case, quoted
    // values, not, and binding tighter than or, parentheses; an empty query holds; others throw.
    [Fact]
    public void RuleQueriesMatchActivities()
    {
        var service = new QueryEvaluationService();
        var fields = new Dictionary<string, string[]> { ["name"] = ["Report \"Q1\".docx"], ["group"] = ["editor.exe", "Editor"] };
        // The field lookup returns an empty array for fields not in the dictionary, so notes
        // behaves as a field with no values.
        bool Matches(string? query) => service.Compile(query)(a => fields.GetValueOrDefault(a, []));

        Assert.True(Matches(null));
        Assert.True(Matches("group = EDITOR"));
        // Inside quotes a doubled quote stands for one, so this searches for "q1" with its quotes,
        // and it matches the name regardless of case.
        Assert.True(Matches("name contains \"\"\"q1\"\"\""));
        // != fails when any value of the field equals the operand, and editor.exe is one of
        // group's two values.
        Assert.False(Matches("group != editor.exe"));
        // A field with no values satisfies !=, because none of its values equals x.
        Assert.True(Matches("notes != x"));
        // Read as group = browser or (group = editor and not name contains draft). The editor
        // value matches and the name has no draft, so the query holds.
        Assert.True(Matches("group = browser or group = editor and not name contains draft"));
        // With the parentheses the first part holds, but notes has no values, so notes contains x
        // fails and makes the whole query false.
        Assert.False(Matches("(group = browser or group = editor) and name contains report and notes contains x"));
        Assert.Throws<FormatException>(() => Matches("group ~ editor"));
        Assert.Throws<FormatException>(() => Matches("(group = editor"));
        Assert.Throws<FormatException>(() => Matches("group = editor name"));
    }
}
