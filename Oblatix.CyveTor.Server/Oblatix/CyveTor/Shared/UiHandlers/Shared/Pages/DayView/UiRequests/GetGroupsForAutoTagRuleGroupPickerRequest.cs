using Oblatix.CyveTor.Shared.Mediator;
using Oblatix.CyveTor.Shared.Time;
using Oblatix.CyveTor.Shared.Ui;

namespace Oblatix.CyveTor.Shared.UiHandlers.Shared.Pages.DayView.UiRequests;

/// <summary>
/// The groups a rule on timelines of the schema may pick, most time first.
/// </summary>
[UiRequest(UiRequestAccess.Private)]
public record GetGroupsForAutoTagRuleGroupPickerRequest(string TimelineSchemaName) : IRequest<GetGroupsForAutoTagRuleGroupPickerResponse>;

public record GetGroupsForAutoTagRuleGroupPickerResponse(GroupsPickerGroupModel[] Groups);

public record GroupsPickerGroupModel(string? DisplayName, string Key, int ReportGroupType, string? IconHash, string? Color, TimeSpanSeconds? TotalTime);
