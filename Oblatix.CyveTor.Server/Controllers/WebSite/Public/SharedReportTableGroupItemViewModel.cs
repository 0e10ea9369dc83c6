/*
 * Carries one row of a shared report's grouped table, holding a tag combination, its notes and
 * total hours, all set by the constructor.
 */
namespace Oblatix.CyveTor.Server.Controllers.WebSite.Public
{
    public class SharedReportTableGroupItemViewModel
    {
        /// <summary>
        /// The default! initializer only silences nullable warnings, since the constructor assigns
        /// both strings at once.
        /// </summary>
        public string TagCombination { get; set; } = default!;
        public string Notes { get; set; } = default!;
        public double TotalHours { get; set; }

        public SharedReportTableGroupItemViewModel(string tagCombination, string notes, double totalHours)
        {
            TagCombination = tagCombination;
            Notes = notes;
            TotalHours = totalHours;
        }
    }
}
