using CyveTor.Server.Plugins.Jira.DataAccess;
using Microsoft.Extensions.Logging;

namespace CyveTor.Server.Plugins.Jira.Sync.Update;

/// <summary>
/// Jira Cloud marks CyveTor's worklogs itself (a worklog property), so updates are applied as they are.
/// </summary>
public class JiraCloudUpdater(DataProvider dataProvider, ILogger<JiraCloudUpdater> logger) : JiraUpdater(dataProvider, logger);
