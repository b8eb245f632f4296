using BeasBusiness.Models.BeasProtokoll;

namespace BeasBusiness.Services.Repositories.Entities;

/// <summary>
/// top caps the row count. A null minPriority applies no priority filter.
/// </summary>
public interface IBeasProtokollsRepository
{
    /// <summary>The newest rows, optionally only <c>priority &gt;= minPriority</c>.</summary>
    Task<List<BeasProtokollDto>> GetRecentAsync(int top, int? minPriority = null, CancellationToken cancellationToken = default);
}
