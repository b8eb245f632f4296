using BeasBusiness.Data;
using BeasBusiness.Services.Repositories.Entities;
using Microsoft.EntityFrameworkCore;

namespace BeasBusiness.Services.Implementations.Entities.MrpResults;

public class MrpResultsService(
    BeasDbContext beasContext
    , TimeProvider timeProvider
    ) : IMrpResultsRepository
{
    private const string YesFlag = "Y";
    /// <summary>
    /// Approval may be stored as the German "J" as well as "Y"; both count as approved.
    /// </summary>
    private const string GermanYesFlag = "J";

    /// <summary>
    /// Counts only lines approved with "J" or "Y" and dated on or before today, inclusive, per
    /// scenario and item pair. Untracked and deferred, so callers compose further filters before
    /// execution.
    /// </summary>
    internal IQueryable<PastPlanningCount> PastPlanning(DateTime today) => beasContext
        .MrpDetails.AsNoTracking()
        .Where(detail => detail.Date <= today && (detail.Approved == GermanYesFlag || detail.Approved == YesFlag))
        .GroupBy(detail => new { detail.ScenarioId, detail.ItemCode })
        .Select(byItem => new PastPlanningCount
        {
            ScenarioId = byItem.Key.ScenarioId,
            ItemCode = byItem.Key.ItemCode,
            Lines = byItem.Count()
        });

    internal sealed class PastPlanningCount
    {
        public int ScenarioId { get; init; }
        public required string ItemCode { get; init; }
        /// <summary>
        /// Nullable although a group count is always at least one.
        /// </summary>
        public int? Lines { get; init; }
    }
}
