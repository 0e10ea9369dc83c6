/*
 * Turns a top group user report row into the per-user usage model for a single group, copying Id,
 * Name and TotalHours unchanged.
 */
using Oblatix.CyveTor.Shared.Reporting.ReportQueries.TopGroupUsers;

namespace Oblatix.CyveTor.Server.UiHandlers.App.PrivateContent.Components.Reports.Groups.Single.All;

public record SingleGroupByUserUsageModel
  (string Id,
   string Name,
   double TotalHours)
  {
    /// <summary>
    /// There is no null check, so a null argument throws a NullReferenceException on the first
    /// property read.
    /// </summary>
    public static SingleGroupByUserUsageModel FromTopGroupUserViewModel
      (TopGroupUserViewModel topGroupUserViewModel) =>
      new(topGroupUserViewModel.Id, topGroupUserViewModel.Name,
          topGroupUserViewModel.TotalHours);
  }
