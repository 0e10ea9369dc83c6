using CyveTor.Server.Plugins.Asana.DataAccess.Models;
using Oblatix.CyveTor.Server.Plugins.TagCombinationsStore.Models;
using Oblatix.CyveTor.Shared.Json;

namespace CyveTor.Server.Plugins.Asana.Mapping;

public static class TagCombinationMapper
{
    /// <summary>
    /// A task as the tags project name, task name; its ids and assignee go into the custom data.
    /// </summary>
    public static StoredTagCombination ToTagCombination(ProjectDto project, TaskDto task)
        => new([project.Name, task.Name], null,
            new { TaskId = task.Id, ProjectId = project.Id, AssigneeId = task.Assignee?.Id }.ToDotNetJson(JsonOptions.Default));
}
