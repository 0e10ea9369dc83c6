using System.Runtime.CompilerServices;
using CyveTor.Server.Plugins.Asana.DataAccess.Models;
using CyveTor.Server.Plugins.Asana.Settings;
using Oblatix.CyveTor.Shared.AppSettings;
using Oblatix.CyveTor.Shared.Multitenancy;
using Oblatix.CyveTor.Shared.TimeProviders;

namespace CyveTor.Server.Plugins.Asana.DataAccess;

/// <summary>
/// The workspaces of the administrator's Asana account, and the tasks of the selected workspace
/// the settings ask for.
/// </summary>
public class DataProvider(DataAccessApi dataAccessApi, GlobalAppSettings appSettings, IMultitenancySettings multitenancySettings)
{
    public IAsyncEnumerable<WorkspaceDto> GetWorkspacesAsync(CancellationToken cancellationToken) => dataAccessApi.GetWorkspaceDataAsync(cancellationToken);

    /// <summary>
    /// Each project's open tasks, and those closed within the days set when closed ones are shown;
    /// with multitenancy and AssignedOnly only those assigned to the tenant's Asana user.
    /// </summary>
    public async IAsyncEnumerable<(ProjectDto Project, TaskDto Task)> GetTasksAsync([EnumeratorCancellation] CancellationToken cancellationToken)
    {
        var snapshot = appSettings.GetSnapshot();
        var settings = snapshot.GetAsanaSettings();
        // Asana lists completed tasks too unless completed_since is given; tomorrow leaves only the
        // open ones.
        var closedSince = settings?.ShowClosed == true ? Clock.Today().AddDays(-(settings.ClosedWithinDays ?? 30)) : Clock.Today().AddDays(1);
        var assigneeId = multitenancySettings.Enabled && settings?.AssignedOnly == true ? snapshot.GetAsanaUser()?.Id : null;

        await foreach (var project in dataAccessApi.GetProjectsAsync(cancellationToken).ConfigureAwait(false))
        {
            await foreach (var task in dataAccessApi.GetTasksAsync(project.Id, closedSince, null, cancellationToken).ConfigureAwait(false))
            {
                if (assigneeId is null || task.Assignee?.Id == assigneeId)
                {
                    yield return (project, task);
                }
            }
        }
    }
}
